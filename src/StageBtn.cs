/*
 * Runs one stage button on the map. In Start it works out its global stage number from its own
 * name and its page's name, renames itself to match, and shows its locked, current or completed
 * state with heart and star sprites. Pressing the button scales it up with a bounce. Releasing it,
 * or dragging off it, scales it back down. A click sends the configured message with the button
 * object to the target, after a short delay when time is running.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class StageBtn : MonoBehaviour
{	
	
		public string message = "OnClick";
		public GameObject target;
		public GameObject maparrow;
		public GameObject Star;
		public Sprite heart_on;
		public Sprite heart_off;
		public UILabel Num;
		public UI2DSprite Bg;

		private float scalerate = 1.2f;
		private float duration = 0.3f;
		private Vector3 scale;
		private int stage;		

		void Start ()
		{
				scale = transform.localScale;

				int pageNum = int.Parse (transform.parent.name.Substring (3));
				// The parent name is "Map" followed by a page number, and the button name is
				// "StageBtn" followed by the stage on that page. Map3 with StageBtn4 gives
				// (3-1)*10+4 = 24.
				stage = (pageNum - 1) * 10 + int.Parse (transform.name.Substring (8));

				gameObject.name = "StageBtn" + stage;		
		
				if (stage <= GameManager.Instance.highstage) {
						Num.text = stage.ToString ();
						Bg.sprite2D = heart_on;
			
						// The highest unlocked stage shows the map arrow instead of stars.
						if (stage == GameManager.Instance.highstage) {
								maparrow.SetActive (true);
								Star.SetActive (false);
						} else {
								Sprite star1 = Star.transform.Find ("Star1").GetComponent<UI2DSprite> ().sprite2D;
								Sprite star3 = Star.transform.Find ("Star3").GetComponent<UI2DSprite> ().sprite2D;

								// With no stored value the count is treated as 1. A count of 1
								// copies Star3's sprite into Star2 and Star3, a count of 3 copies
								// Star1's sprite into both, and any other count leaves the sprites
								// unchanged.
								int star = EncryptedPlayerPrefs.GetInt ("Star_" + stage, 1);
								if (star == 1) {
										Star.transform.Find ("Star2").GetComponent<UI2DSprite> ().sprite2D = star3;
										Star.transform.Find ("Star3").GetComponent<UI2DSprite> ().sprite2D = star3;
								} else if (star == 3) {
										Star.transform.Find ("Star2").GetComponent<UI2DSprite> ().sprite2D = star1;
										Star.transform.Find ("Star3").GetComponent<UI2DSprite> ().sprite2D = star1;
								}
						}
				} else {
						Num.gameObject.SetActive (false);	
						Bg.sprite2D = heart_off;
						Star.SetActive (false);
				}
		}
		
		public void OnDrag (Vector2 delta)
		{			
				Ray ray = UICamera.currentCamera.ScreenPointToRay (UICamera.currentTouch.pos);
				RaycastHit hit;
				// Shrinks the button back as soon as the touch ray, cast up to 10 units, misses
				// this collider.
				if (!Physics.Raycast (ray, out hit, 10) || !hit.collider.gameObject.Equals (gameObject)) {
						OnDragOut ();
				}
		}

		void OnDragOut ()
		{			
				TweenParms parms = new TweenParms ()
						.Prop ("localScale", scale)
						.Ease (EaseType.EaseOutBounce);
				HOTween.To (transform, duration, parms);
		}

		public void OnPress (bool isPressed)
		{
				if (isPressed) {
						TweenParms parms = new TweenParms ()
								.Prop ("localScale", new Vector3 (scale.x * scalerate, scale.y * scalerate, 1))
								.Ease (EaseType.EaseOutBounce);
						HOTween.To (transform, duration, parms);
				} else {
						// Shrinks the button 0.2 s after release, so most of the 0.3 s grow tween
						// can finish first.
						Invoke ("OnDragOut", duration - 0.1f);
				}
		}

		void OnClick ()
		{
				// WaitForSeconds uses scaled time and would never finish while the game is paused.
				// When timeScale is 0 the message is sent at once, otherwise after the press
				// animation's 0.3 s.
				if (Time.timeScale > 0f) {
						StartCoroutine (sendEvent (duration));
				} else {
						if (target) {
								target.SendMessage (message, gameObject.transform.gameObject, SendMessageOptions.DontRequireReceiver);
						}
				}
				GameManager.Instance.Btn_sound ();
		}

		IEnumerator sendEvent (float delayTime)
		{
				yield return new WaitForSeconds (delayTime);
				if (target) {
						// Passes the button's own GameObject, so receivers can read the renamed
						// "StageBtn" name.
						target.SendMessage (message, gameObject.transform.gameObject, SendMessageOptions.DontRequireReceiver);
				}
		}
}
