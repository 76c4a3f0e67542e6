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
            // Corners are placed at plus or minus half of localSize around the transform, as for a
            // centred pivot. NGUI's widgets place their corners by their pivot.
            Vector2 h = w.localSize * 0.5f;
            foreach (Vector3 corner in new[] { new Vector3(-h.x, -h.y), new Vector3(h.x, -h.y), new Vector3(-h.x, h.y), new Vector3(h.x, h.y) })
            {
                Vector3 p = ToSpace(w.transform, relativeTo, corner);
                if (!any) { lo = hi = p; any = true; continue; }
                lo = Vector3.Min(lo, p);
                hi = Vector3.Max(hi, p);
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
            p = t.localPosition + t.localRotation * Vector3.Scale(p, t.localScale);
        return p;
    }
}
