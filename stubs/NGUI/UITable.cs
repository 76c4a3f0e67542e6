// Stand-in for NGUI's UITable: lays out its active children in a grid of `columns` (0 = one row), top-left first, downwards.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
    public enum Sorting { None, Alphabetic }

    public int columns = 1;
    public Vector2 padding = Vector2.zero;
    public Sorting sorting = Sorting.None;

    void Start() { Reposition(); }

    public void Reposition()
    {
        var list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
            if (transform.GetChild(i).gameObject.activeSelf) list.Add(transform.GetChild(i));
        if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        if (list.Count == 0) return;

        int cols = columns > 0 ? columns : list.Count;
        int rows = (list.Count + cols - 1) / cols;
        var bounds = new Bounds[list.Count];
        float[] colW = new float[cols], rowH = new float[rows];
        for (int i = 0; i < list.Count; i++)
        {
            bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(transform, list[i]);
            colW[i % cols] = Mathf.Max(colW[i % cols], bounds[i].size.x);
            rowH[i / cols] = Mathf.Max(rowH[i / cols], bounds[i].size.y);
        }

        float y = 0f;
        for (int r = 0; r < rows; r++)
        {
            float x = 0f;
            for (int c = 0; c < cols && r * cols + c < list.Count; c++)
            {
                int i = r * cols + c;
                Vector3 pos = list[i].localPosition;
                pos.x += x + padding.x - bounds[i].min.x;
                pos.y += -y - padding.y - bounds[i].max.y;
                list[i].localPosition = pos;
                x += colW[c] + 2f * padding.x;
            }
            y += rowH[r] + 2f * padding.y;
        }
    }
}
