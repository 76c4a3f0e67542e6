/*
 * Drives the island intro scene: the first time through it shows a typed-out story panel, and
 * afterwards it goes straight to a rowing sequence. Start checks the "seenstroy" game flag. If the
 * flag is missing, it fades the story panel out after the text has had time to type, then calls
 * SkipBtnClick. SkipBtnClick records the flag, destroys the panel and starts the rowing log via
 * RowSceneStart. Each row click adds a line to a scrolling log. A later row-finished event fades
 * out and loads the "Game" level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class IslandScene : MonoBehaviour
{
		public UI2DSprite intro_art;
		public Sprite intro_art2;
		public AudioClip bgClips;
		public UITable QuestTable;
		public CoolingBtn rowBtn;
		public GameObject FadeOut;
		public GameObject Story;
		public UILabel stroyText;
		/// <summary>
		/// Counts OnRowClick calls. OnRowFinished only leaves the scene once this is above 1.
		/// </summary>
		private int rowCount = 0;

		void Awake ()
		{
				// In debug mode the row button cools down in 0.2 s, so the sequence can be clicked
				// through quickly.
				if (GameManager.Instance.debugMode) {
						rowBtn.cooltime = 0.2f;
				}
		}

		// Use this for initialization
		void Start ()
		{
				GameManager.Instance.ToMobileNative ("flurry", "island");

				if (GameManager.Instance.game.ContainsKey ("seenstroy")) {
						Destroy (Story);
						RowSceneStart ();
				} else {
						Story.SetActive (true);
						stroyText.text = getStoytext ();

						int speed = stroyText.gameObject.GetComponent<TypewriterEffect> ().charsPerSecond;
						// Waits for the full typing time plus 4 s. For example, 200 characters at
						// 20 chars/s gives 10 s + 4 s = 14 s before the 1 s fade to alpha 0
						// starts.
						float delay = stroyText.text.Length * (1f / speed) + 4f;
						UIPanel panel = Story.GetComponent<UIPanel> ();

						HOTween.To (panel, 1, new TweenParms ()
								.Prop ("alpha", 0)
								.Ease (EaseType.Linear)
								.Delay (delay)
								.OnComplete (() => {
			
										// Passing null is fine because SkipBtnClick ignores its
										// argument.
										SkipBtnClick (null);
						}));
				}
		}

		string getStoytext ()
		{
				// Each English sentence is a lookup key for getString. The translated lines are
				// joined with CRLF, so the panel shows one sentence per line.
				string rt = GameManager.Instance.getString ("Dark Island has been infiltrated by the dark.")
						+ "\r\n" + GameManager.Instance.getString ("Dragon Mika crashed somewhere in the woods in the dark.")
						+ "\r\n" + GameManager.Instance.getString ("Finding the Dragon Mika, you must escape the island.")
						+ "\r\n" + GameManager.Instance.getString ("Time seems not much left.")
						+ "\r\n" + GameManager.Instance.getString ("It is impossible for one person to survive in this dangerous island.")
						+ "\r\n" + GameManager.Instance.getString ("To create a village, you must gather people.")
						+ "\r\n" + GameManager.Instance.getString ("To create a hut where people can stay, you should gather the wood.")
						+ "\r\n" + GameManager.Instance.getString ("You should put traps in the forest, to have foods with them and to make armor to protect your body.")
						+ "\r\n" + GameManager.Instance.getString ("When everything is ready, you leave to explore the dark forest with compass, water, food and weapons.")
						+ "\r\n" + GameManager.Instance.getString ("After finding dragon Mika which is called by people the Dark Dragon, you are sure to escape the island.")
						+ "\r\n" + GameManager.Instance.getString ("First of all, you should need to find a house to stay in.");
		
				return rt;
		}

		void RowSceneStart ()
		{
				AudioClip sound = Resources.Load ("Sounds/wave", typeof(AudioClip)) as AudioClip;
				GameManager.Instance.Bg_sound (sound);
				// Both coroutines start now, so the second line appears about 2.9 s after the
				// first.
				StartCoroutine (putLog (0.1f, "this is the dark dragon island."));
				StartCoroutine (putLog (3f, "for the time being, I should hide here."));
		}

		IEnumerator putLog (float delayTime, string text)
		{
				yield return new WaitForSeconds (delayTime);
				// The key is translated only after the wait has passed.
				notify (GameManager.Instance.getString (text));
		}

		void notify (string _text)
		{
				// Saves the table's position before the new child is added. It is restored after
				// Reposition so the table can tween from there.
				Vector3 pos = QuestTable.transform.localPosition;

				// Keeps the log to about 20 entries by removing the oldest one. DestroyImmediate
				// is needed so that the child count and the measured bounds no longer include it.
				if (QuestTable.transform.childCount > 20) {
						DestroyImmediate (QuestTable.transform.GetChild (0).gameObject);	
						// Moves the table up by the height of the remaining content, measured from
						// 180.
						pos.y = 180 - NGUIMath.CalculateRelativeWidgetBounds (QuestTable.transform).size.y;
						QuestTable.transform.localPosition = pos;
				}
				// Completes any typing still in progress and turns earlier entries white, so only
				// the newest entry is yellow.
				for (int i=0; i<QuestTable.transform.childCount; i++) {
						QuestTable.transform.GetChild (i).GetComponent<TypewriterEffect> ().Finish ();
						QuestTable.transform.GetChild (i).GetComponent<UILabel> ().color = Color.white;
				}
		
				GameObject go = (GameObject)Instantiate (Resources.Load ("Prefabs/Log"));
				UILabel label = go.GetComponent<UILabel> ();
				label.text = _text;
				label.color = Color.yellow;
				// The name takes the child count before parenting, so entries are numbered from 0
				// in the order they were added.
				go.name = "Log_" + QuestTable.transform.childCount;
				go.transform.parent = QuestTable.transform;
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
		
				QuestTable.Reposition ();
				QuestTable.transform.localPosition = pos;
				Vector3 parentPos = QuestTable.transform.parent.localPosition;
				parentPos.y = 0;
				// Resets the parent scroll panel to its origin so the log is not left scrolled.
				QuestTable.transform.parent.GetComponent<UIPanel> ().clipOffset = Vector2.zero;		
				QuestTable.transform.parent.localPosition = parentPos;
		
				// The target y is 180 minus the content height. For example, 300 units of content
				// slide the table to y = -120 over 0.5 s.
				pos.y = 180 - NGUIMath.CalculateRelativeWidgetBounds (QuestTable.transform).size.y;
				HOTween.To (QuestTable.gameObject.transform, 0.5f, new TweenParms ().Prop ("localPosition", pos));
		}

		void OnRowClick (GameObject obj)
		{
				rowCount++;
				StartCoroutine (putLog (0.5f, "the boat is moving."));

				// Only the first click swaps in the second intro art.
				if (rowCount == 1) {
						intro_art.sprite2D = intro_art2;
				}
		}

		void OnRowFinished (GameObject obj)
		{
				// Needs at least two row clicks before leaving. The 3 s Invoke gives the fade-out
				// time to play before GoToRoom loads the next level.
				if (rowCount > 1) {
						notify (GameManager.Instance.getString ("there is a old hut, I will stay there."));
						Invoke ("GoToRoom", 3.0f);
						FadeOut.SetActive (true);
				}
		}

		void SkipBtnClick (GameObject g)
		{
				GameManager.Instance.addGame ("seenstroy", 1);
				Destroy (Story);
				RowSceneStart ();
		}

		void BgBtnClick (GameObject g)
		{
				// Stops the typewriter and sets the whole story at once, so the text appears
				// without typing.
				stroyText.gameObject.GetComponent<TypewriterEffect> ().enabled = false;
				stroyText.text = getStoytext ();
		}

		void GoToRoom ()
		{
				// Sets the "start" flag before loading the "Game" level.
				GameManager.Instance.addGame ("start", 1);
			
				Resources.UnloadUnusedAssets ();
				System.GC.Collect ();
				Application.LoadLevel ("Game");
				GameManager.Instance.ToMobileNative ("achieve", "1");
				GameManager.Instance.showAchievmentPopup ("there is a dark island.");
		}
}
