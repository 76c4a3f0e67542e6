// Stand-in for NGUI's NGUIMath: the bounds of the active widgets under a transform, in another transform's space.
using UnityEngine;

public static class NGUIMath
{
    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        return CalculateRelativeWidgetBounds(trans, trans);
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        bool any = false;
        Vector3 lo = Vector3.zero, hi = Vector3.zero;
        foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>(true))
        {
            if (!w.enabled || !Shown(w.transform, relativeTo)) continue;
            Vector2 min, max;
            w.GetRect(out min, out max);
            foreach (Vector3 corner in new[] { new Vector3(min.x, min.y), new Vector3(max.x, min.y), new Vector3(min.x, max.y), new Vector3(max.x, max.y) })
            {
                Vector3 p = ToSpace(w.transform, relativeTo, corner);
                if (!any) { lo = hi = p; any = true; continue; }
                lo = new Vector3(Mathf.Min(lo.x, p.x), Mathf.Min(lo.y, p.y), Mathf.Min(lo.z, p.z));
                hi = new Vector3(Mathf.Max(hi.x, p.x), Mathf.Max(hi.y, p.y), Mathf.Max(hi.z, p.z));
            }
        }
        return new Bounds((lo + hi) * 0.5f, hi - lo);
    }

    static bool Shown(Transform t, Transform root)
    {
        for (; t != null && t != root; t = t.parent) if (!t.gameObject.activeSelf) return false;
        return true;
    }

    static Vector3 ToSpace(Transform t, Transform root, Vector3 p)
    {
        for (; t != null && t != root; t = t.parent)
        {
            Vector3 s = t.localScale;
            p = t.localPosition + t.localRotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
        }
        return p;
    }
}
