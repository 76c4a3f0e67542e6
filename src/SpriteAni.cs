using UnityEngine;

/// <summary>
/// Cycles the UI2DSprite on this object through frames, ten a second; empty slots are skipped.
/// </summary>
public class SpriteAni : MonoBehaviour {
	public Sprite[] frames = new Sprite[9];
	const float FRAME_TIME = 0.1f;

	void Update(){
		if(frames.Length == 0) return;
		Sprite s = frames[(int)(Time.time / FRAME_TIME) % frames.Length];
		UI2DSprite sprite = GetComponent<UI2DSprite>();
		if(s != null && sprite != null){
			sprite.sprite2D = s;
		}
	}
}
