// Stand-in for NGUI's UIWidget: a rectangle of width x height centred on its transform, with colour, alpha and depth.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int depth;
    protected int mWidth = 100;
    protected int mHeight = 100;

    public float alpha { get { return color.a; } set { color.a = value; } }
    public virtual int width { get { return mWidth; } set { mWidth = value; } }
    public virtual int height { get { return mHeight; } set { mHeight = value; } }
    public Vector2 localSize { get { return new Vector2(width, height); } }
}
