// Stand-in for NGUI's UIWidget: a rectangle of width x height around its pivot, with colour, alpha and depth.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public Color color = Color.white;
    public Pivot pivot = Pivot.Center;
    public int depth;
    protected int mWidth = 100;
    protected int mHeight = 100;

    public float alpha { get { return color.a; } set { color.a = value; } }
    public virtual int width { get { return mWidth; } set { mWidth = value; } }
    public virtual int height { get { return mHeight; } set { mHeight = value; } }
    public Vector2 localSize { get { return new Vector2(width, height); } }

    // The corner offsets of the rectangle from the transform's origin, in local space.
    internal void GetRect(out Vector2 min, out Vector2 max)
    {
        int p = (int)pivot;
        float px = (p % 3) * 0.5f, py = 1f - (p / 3) * 0.5f;
        min = new Vector2(-px * width, -py * height);
        max = new Vector2(min.x + width, min.y + height);
    }
}
