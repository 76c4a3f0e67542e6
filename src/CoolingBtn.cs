/*
 * Drives a cooldown button whose child "progress" sprite fills from 0 to 1 over cooltime seconds.
 * A click on a full bar fires the message to target, then OnFinished fires coolDone when the fill
 * tween completes. Disabled, the collider and the dimmed alpha block input, and the fill state
 * decides whether alphas return to full. Other code can start a partial cooldown with coolDown or
 * end one with clearCooldown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CoolingBtn : MonoBehaviour {
	public GameObject target;
	public float cooltime=10;
	/// <summary>
	/// Found among the children in Awake; setDisable toggles it so a disabled button stops
	/// receiving touches.
	/// </summary>
	private BoxCollider boxcollider;
	public string message=string.Empty;
	public string coolDone=string.Empty;
	public UI2DSprite progress;
	public UI2DSprite cover;
	public AudioClip btn_sound;
	public string soundfile;
	public bool Disabled;
	public bool ChangeTextColor=true;
	public bool ChangeProgressColor=true;
	public Color changedColor = new Color(0.858823549747467f, 0.2000000029802322f, 0.06666667014360428f, 1f);
		
	/// <summary>
	/// Delay before sendEvent runs and before the released label colour resets; it is not assigned
	/// anywhere in this class, so it keeps its default unless set elsewhere.
	/// </summary>
	private float duration;
	
	public UILabel label;
	
	public Dictionary<string,float> cost;
	
	public bool weaponButton=false;
	public bool soundOn=true;
	public bool readySound=false;
	
	void Awake(){
		boxcollider = GetComponentInChildren<BoxCollider>();
		label = GetComponentInChildren<UILabel>();
		progress = transform.Find("progress").GetComponent<UI2DSprite>();
		if(transform.Find("cover")!=null){
			cover = transform.Find("cover").GetComponent<UI2DSprite>();
		}
		
		// An empty soundfile leaves btn_sound as assigned; OnClick then falls back to the generic
		// button sound when it is null.
		if(soundfile.Length>0){
			btn_sound = (AudioClip)Resources.Load("Sounds/"+soundfile, typeof(AudioClip));
		}		
	}
	
	public void setDisable(bool _disble){
		Disabled = _disble;
		boxcollider.enabled = !_disble;
		// The lookups are repeated so the method works even when called before Awake has cached
		// these children.
		if(label==null){
			label = GetComponentInChildren<UILabel>();
		}
		if(progress==null){
			progress = transform.Find("progress").GetComponent<UI2DSprite>();
		}
		if(cover == null&&transform.Find("cover")!=null){
			cover = transform.Find("cover").GetComponent<UI2DSprite>();
		}
		
		if(cover!=null){
			if(Disabled){
				float target = 0.3f;
				label.alpha = target;
				cover.alpha = target;
				progress.alpha = target;
			}else{
				// Re-enabling mid-cooldown leaves everything dimmed; OnFinished restores full
				// alpha when the fill completes.
				if(progress.fillAmount == 1){
					float target = 1f;
					label.alpha = target;
					cover.alpha = target;
					progress.alpha = target;
				}
			}
		}else{
			if(Disabled){
				float target = 0.3f;
				label.alpha = target;
				progress.alpha = target;
			}else{
				if(progress.fillAmount == 1){
					float target = 1f;
					label.alpha = target;
					progress.alpha = target;
				}
			}
		}	
	}
		
	public void OnDrag (Vector2 delta)
    {
	        // Ray cast from the current touch, up to 10 units; leaving this button's collider
	        // counts as dragging out and resets the label colour.
	        Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
			RaycastHit hit;
			if (!(Physics.Raycast(ray, out hit, 10) && hit.collider.gameObject.Equals(gameObject)))
		        OnDragOut();
    }
	
	void OnDragOut(){
		if(Disabled==false&&ChangeTextColor)
			label.color = Color.white;
	}
	
	public void OnPress(bool isPressed){			
		if(Disabled==false){
			if(progress.fillAmount >= 1){
				if(isPressed){
					if(ChangeTextColor)
						label.color = changedColor;
				}else if(Time.timeScale>0){
					Invoke ("OnDragOut",duration-0.1f);
				}else if(Time.timeScale<=0){
					OnDragOut();
				}		
			} 
		}
	}
	
	public void OnClick(){		
		
		if(Disabled) return;
		
		if(progress.fillAmount >= 1){
			// WaitForSeconds runs on scaled time and would not finish while paused, so at
			// timeScale 0 the message is sent immediately with no cooldown started.
			if(Time.timeScale>0)
				StartCoroutine(sendEvent(duration));
			else
				target.SendMessage(this.message,this.transform.gameObject, SendMessageOptions.DontRequireReceiver);
			
			if(soundOn){
				if(btn_sound!=null){
					GameManager.Instance.Effect_sound(btn_sound);
				}else
				GameManager.Instance.Btn_sound();
			}
		}	
	}

	public void coolDown(float fillAmount=0f){
		if(cover!=null){
			cover.alpha = 0.5f;
		}
		
		progress.fillAmount = fillAmount;	

		if(ChangeTextColor){			
			label.color = Color.white;
			label.alpha = 0.3f;
		}		
		
		Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms()
		.Prop("fillAmount",1f)
		.OnComplete(OnFinished);
		// Only the remaining share of the time is used: with cooltime 10 and fillAmount 0.4 the
		// bar fills from 0.4 to 1 in 6 seconds.
		Holoville.HOTween.HOTween.To(progress,cooltime-cooltime*fillAmount,parms);
	}
	
	public void clearCooldown(){
		if(cover!=null){
			cover.alpha = 1f;
		}
		progress.fillAmount = 1;	
		if(ChangeTextColor){
			label.color = Color.white;
		}
		if(ChangeProgressColor){			
			progress.color = changedColor;	
		}
		// Killing the tween also stops its OnComplete, so OnFinished and the coolDone message
		// don't run.
		Holoville.HOTween.HOTween.Kill(progress);
	}
	
	IEnumerator sendEvent(float delayTime) {	      
		yield return new WaitForSeconds(delayTime);
		
		if(cover!=null){
			cover.alpha = 0.5f;
		}
		
		progress.fillAmount = 0;	

		if(ChangeTextColor){			
			label.color = Color.white;
			label.alpha = 0.3f;
		}		
		
		Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms()
		.Prop("fillAmount",1f)
		.OnComplete(OnFinished);
		Holoville.HOTween.HOTween.To(progress,cooltime,parms);
		
		if(target)
			if(Disabled==false)
				if(this.message.Length>0)
					target.SendMessage(this.message,this.transform.gameObject, SendMessageOptions.DontRequireReceiver);
	}
	
	void OnFinished(){
		if(ChangeProgressColor)
			progress.color = changedColor;
		if(Disabled){
			float target = 0.3f;
			label.alpha = target;
			progress.alpha = target;
		}else{
			float target = 1f;
			label.alpha = target;
			progress.alpha = target;
		}
		
		if(cover!=null){
				if(Disabled){
					cover.alpha = 0.3f;
				}else{
					cover.alpha = 1;
				}
		}
		
		if(target)
		if(Disabled==false)
				if(coolDone.Length>0)
					target.SendMessage(this.coolDone,this.transform.gameObject, SendMessageOptions.DontRequireReceiver);
		if(readySound){
			AudioClip ready_sound = (AudioClip)Resources.Load("Sounds/ready", typeof(AudioClip));
			GameManager.Instance.Effect_sound(ready_sound);
		}
	}
	
}
