// Stand-in for NGUI's TweenScale: while enabled, scales its transform from `from` to `to` over `duration`, then disables itself.
using UnityEngine;

public class TweenScale : MonoBehaviour
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;
    public float duration = 1f;
    float mFactor;

    void OnEnable() { mFactor = 0f; }

    void Update()
    {
        mFactor = duration > 0f ? Mathf.Min(1f, mFactor + Time.deltaTime / duration) : 1f;
        transform.localScale = Vector3.Lerp(from, to, mFactor);
        if (mFactor >= 1f) enabled = false;
    }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale ts = go.GetComponent<TweenScale>();
        if (ts == null) ts = go.AddComponent<TweenScale>();
        ts.from = go.transform.localScale;
        ts.to = scale;
        ts.duration = duration;
        ts.mFactor = 0f;
        ts.enabled = true;
        return ts;
    }
}
