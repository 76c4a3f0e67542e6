// Stand-in for NGUI's UIPlayTween: a tap plays its target's TweenScale back the other way (fold / unfold).
using UnityEngine;

public class UIPlayTween : MonoBehaviour
{
    public GameObject tweenTarget;

    void OnClick()
    {
        TweenScale t = tweenTarget.GetComponent<TweenScale>();
        if (t == null) return;
        Vector3 from = t.from;
        t.from = t.to;
        t.to = from;
        t.enabled = true;
    }
}
