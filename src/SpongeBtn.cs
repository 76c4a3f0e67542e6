using UnityEngine;

/// <summary>
/// A button like NGUIBtn; SetFocus marks the selected tab by its sprite's alpha.
/// </summary>
public class SpongeBtn : NGUIBtn {

	public void SetFocus(bool focus){
		UI2DSprite sprite = GetComponent<UI2DSprite>();
		if(sprite != null){
			sprite.alpha = focus ? 1f : 0.5f;
		}
	}
}
