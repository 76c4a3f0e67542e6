// Stand-in for NGUI's NGUITools, with the one helper the scripts call.
using UnityEngine;

public static class NGUITools
{
    // NGUI makes re-parented widgets find their new panel here; these widgets keep no panel, so there is nothing to refresh.
    public static void MarkParentAsChanged(GameObject go) { }
}
