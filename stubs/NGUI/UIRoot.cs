// Stand-in for NGUI's UIRoot: the UI is laid out for the host's 720x1280 screen, so a pixel is one UI unit.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public static float GetPixelSizeAdjustment(GameObject go) { return 1f; }
}
