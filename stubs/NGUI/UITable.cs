// Stand-in for NGUI's UITable: lays out its active children in one column, top first, downwards.
using UnityEngine;

public class UITable : MonoBehaviour
{
    void Start() { Reposition(); }

    public void Reposition()
    {
        float y = 0f;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeSelf) continue;
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, child);
            Vector3 pos = child.localPosition;
            pos.x -= b.min.x;
            pos.y -= y + b.max.y;
            child.localPosition = pos;
            y += b.size.y;
        }
    }
}
