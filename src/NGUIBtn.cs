using UnityEngine;

/// <summary>
/// A click sends message to target with this button's GameObject. Disabled buttons take no tap
/// (their collider is off) and are dimmed.
/// </summary>
public class NGUIBtn : MonoBehaviour {
	public GameObject target;
	public string message = string.Empty;
	public bool Disabled;
	public Buttons eventBtn;
	public UI2DSprite ui2DSprite;
	public int num;
	public int numLeft;

	void Awake(){
		if(ui2DSprite == null){
			ui2DSprite = GetComponent<UI2DSprite>();
		}
	}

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

	void OnClick(){
		if(Disabled) return;
		if(target != null && message.Length > 0){
			target.SendMessage(message, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}
