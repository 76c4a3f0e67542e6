using UnityEngine;

/// <summary>
/// Sends message to target with this button's GameObject. setDisable turns the collider off and
/// dims the button; SetFocus marks the selected tab by its sprite's alpha.
/// </summary>
public class SpongeBtn : MonoBehaviour {
	public GameObject target;
	public string message = string.Empty;
	public bool Disabled;

	public void setDisable(bool _disable){
		Disabled = _disable;
		BoxCollider boxcollider = GetComponentInChildren<BoxCollider>();
		if(boxcollider != null){
			boxcollider.enabled = !_disable;
		}
		float alpha = _disable ? 0.3f : 1f;
		foreach(UILabel label in GetComponentsInChildren<UILabel>(true)){
			label.alpha = alpha;
		}
		foreach(UI2DSprite sprite in GetComponentsInChildren<UI2DSprite>(true)){
			sprite.alpha = alpha;
		}
	}

	public void SetFocus(bool focus){
		UI2DSprite sprite = GetComponent<UI2DSprite>();
		if(sprite != null){
			sprite.alpha = focus ? 1f : 0.5f;
		}
	}

	void OnClick(){
		if(Disabled) return;
		if(target != null && message.Length > 0){
			target.SendMessage(message, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}
