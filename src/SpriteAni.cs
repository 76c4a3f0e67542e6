using UnityEngine;

/// <summary>
/// Cycles the UI2DSprite on this object through frames, ten a second; empty slots are skipped.
/// </summary>
public class SpriteAni : MonoBehaviour {
	public Sprite[] frames = new Sprite[9];
	const float FRAME_TIME = 0.1f;
	UI2DSprite sprite;

	void Awake(){
		sprite = GetComponent<UI2DSprite>();
	}

	void Update(){
		if(frames.Length == 0) return;
		Sprite s = frames[(int)(Time.time / FRAME_TIME) % frames.Length];
		if(s != null && sprite != null){
			sprite.sprite2D = s;
		}
	}
}
