// Stand-in for NGUI's UIPanel: holds the draw depth, alpha and clip offset the scripts set (nothing is drawn).
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public int depth;
    public float alpha = 1f;
    public Vector2 clipOffset;
}
