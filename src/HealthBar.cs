/*
 * Shows a value on two bars: Fore tweens to a new fill quickly and the optional Middle bar follows
 * more slowly, so the gap shows the latest change.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour {
	public UI2DSprite Fore;
	public UI2DSprite Middle;
	public float foreTime = 0.3f;
	public float middleTime = 1.2f;
	
	void Start () {
	}
	
	public void Init(){
		Fore.fillAmount = 1f;
		if(Middle!=null){
			Middle.fillAmount = 1f;
		}
	}
	
	public float fillAmount{
		get{
			// Returns Fore's current fill, which lags the last value set while its tween is still
			// running.
			return Fore.fillAmount;
		}set{
			if(Middle!=null){
				Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms()
				.Prop("fillAmount",value)
				.Ease(Holoville.HOTween.EaseType.EaseOutQuart);
				Holoville.HOTween.HOTween.To(Middle,middleTime,parms);
			}
			if(Fore !=null){
				Holoville.HOTween.TweenParms parms2 = new Holoville.HOTween.TweenParms()
				.Prop("fillAmount",value)
				.Ease(Holoville.HOTween.EaseType.EaseOutQuart);
				Holoville.HOTween.HOTween.To(Fore,foreTime,parms2);
			}
		}
	}
}
