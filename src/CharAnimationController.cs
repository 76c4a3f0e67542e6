using UnityEngine;

/// <summary>
/// The direction the player faces, set by PlayerController on each move.
/// </summary>
public class CharAnimationController : MonoBehaviour {
	public enum eDir { LEFT, RIGHT, DOWN, UP }

	public eDir CurrentDir = eDir.DOWN;
}
