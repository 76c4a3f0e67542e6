/*
 * Sets this sprite's transparency from the game's "temperature" value. It is set at once on
 * enable, or faded over five seconds with HOTween when changeRoomMode runs.
 */
using UnityEngine;
using Holoville.HOTween;

public class BgMode : MonoBehaviour {

	public UI2DSprite Bg;
	// Use this for initialization
	void Awake () {
		Bg = GetComponent<UI2DSprite>();
	}

	void OnEnable () {
		if(Bg == null) 	Bg = GetComponent<UI2DSprite>();
		Bg.alpha = getAlpha();
	} 

	/// <summary>
	/// Temperature 0 to 4 maps to alpha 0.8, 0.4, 0.2, 0.1 and 0; any other value leaves the sprite
	/// opaque.
	/// </summary>
	float getAlpha () {
		float _alpha = 1;
		switch (GameManager.Instance.getGame ("temperature")) {
		case 0:
				_alpha = 0.8f;
			break;
		case 1:
				_alpha = 0.4f;
			break;
		case 2:
				_alpha = 0.2f;
			break;
		case 3:
				_alpha = 0.1f;
			break;
		case 4:
				_alpha = 0.0f;
			break;
		}
		return _alpha;
	}

	void changeRoomMode () {
		HOTween.Kill(Bg);
		TweenParms tp = new TweenParms();
		tp.Prop("alpha",getAlpha());
		HOTween.To(Bg,5f,tp);
	}
}
