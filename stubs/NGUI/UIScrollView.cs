// Stand-ins for NGUI's UIScrollView and UIDragScrollView: markers linking a draggable item to its scroll view.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}
