/*
 * Runs the stage-select map. On load it plays the map music, scrolls to the current stage's button
 * and lights the progress dots for every stage below the highest one reached. Tapping an unlocked
 * stage fills in a popup with its score, title and description. Confirming the popup stores the
 * chosen stage and loads the "World" level. The home button returns to the "Game" level instead.
 */
using UnityEngine;

public class MapScene : MonoBehaviour
{
		public GameObject ScrollView;
		public GameObject StagePopup;
		public Transform DotTransform;
		public Sprite dotOn;

		/// <summary>
		/// Set only by gotoStage. gotoGame copies it into currentstage.
		/// </summary>
		private int selectdstage = 0;

		void Awake ()
		{
				AudioClip sound = Resources.Load ("Sounds/dungeon", typeof(AudioClip)) as AudioClip;
				GameManager.Instance.Bg_sound (sound);

				// Maps the stage number to a page and a button on that page. Stage 13 gives page 1
				// and StageBtn3, stage 20 gives page 1 and StageBtn10, and stage 1 gives page 0
				// and StageBtn1.
				int pageNum = (GameManager.Instance.currentstage - 1) / 10;
				int stageNum = GameManager.Instance.currentstage % 10;
				if (stageNum == 0) {
						stageNum = 10;
				}
				// Uses the per-page button name. That name is still valid here because every Awake
				// runs before StageBtn.Start renames its object to the global stage number.
				float y = ScrollView.transform.Find ("Grid/Map" + (pageNum + 1) + "/StageBtn" + stageNum).localPosition.y;
		
				// Pages are 1280 units apart. The offset is clamped between 0 and -8960, which is
				// seven page heights.
				float pos = pageNum * -1280 - (y);
				if (pos < -8960) {		
						pos = -8960;
				}
				if (pos > 0) {
						pos = 0;
				}
				ScrollView.transform.localPosition = new Vector3 (0, pos, 0);
				// The clip offset is set to the opposite of the panel's move, so the clipped view
				// lines up with the scrolled content.
				ScrollView.GetComponent<UIPanel> ().clipOffset = new Vector2 (0, -pos);
		
				setStageDots ();
		}

		void setStageDots ()
		{
				// Lights the dots for stages below the highest one. A highstage of 4 lights Dot1
				// to Dot3, and a highstage of 1 or less lights none.
				for (int i=0; i<GameManager.Instance.highstage-1; i++) {
						Transform tra = DotTransform.Find ("Dot" + (i + 1));
						foreach (Transform child in tra) {
								child.GetComponent<UI2DSprite> ().sprite2D = dotOn;
						}
				}
		}

		public void gotoGame (GameObject obj)
		{
				// The "Waiting" overlay stays visible while the next level loads.
				StagePopup.transform.Find ("Waiting").gameObject.SetActive (true);

				GameManager.Instance.currentstage = selectdstage;
				GameManager.Instance.setGame ("currentstage", GameManager.Instance.currentstage);
				Resources.UnloadUnusedAssets ();
				System.GC.Collect ();

				// Resets all three progress values to 1 before the new stage starts.
				GameManager.Instance.light_progress = GameManager.Instance.wood_progress = GameManager.Instance.trap_progress = 1;
				StartCoroutine (Timer.Start (0.2f, false, () => {
						Application.LoadLevel ("World");
				}));
		}

		public void gotoHome (GameObject obj)
		{
				GameManager.Instance.activeModule = ActiveModule.Path;
				// The pack taken out of stores at embark goes back unused.
				GameManager.Instance.addStoreM (GameManager.Instance.outfit);
				Resources.UnloadUnusedAssets ();
				System.GC.Collect ();
				Application.LoadLevel ("Game");
		}

		public void AchivementCallBack (GameObject obj)
		{
				GameManager.Instance.ToMobileNative ("achievements", string.Empty);
		}

		public void gotoStage (GameObject obj)
		{
				// Reads the number after the 8-character "StageBtn" prefix, which StageBtn.Start
				// has set to the global stage number.
				int stage = int.Parse (obj.name.Substring (8));
				// Taps on locked stages are ignored.
				if (stage <= GameManager.Instance.highstage) {
						selectdstage = stage;
						StagePopup.SetActive (true);
			
						int highscore = EncryptedPlayerPrefs.GetInt ("HighScore_" + stage, 0);
						// A stored score of 0, which is also the default, hides the score label.
						// Other scores are grouped, for example 12345 becomes "12,345".
						if (highscore == 0) {
								StagePopup.transform.Find ("Child/Score").gameObject.SetActive (false);
						} else {
								StagePopup.transform.Find ("Child/Score").gameObject.SetActive (true);
								StagePopup.transform.Find ("Child/Score").GetComponent<UILabel> ().text = highscore.ToString ("#,##0");
						}
						StagePopup.transform.Find ("Child/Stage").GetComponent<UILabel> ().text = GameManager.Instance.getString ("STAGE") + " " + stage;
						StagePopup.transform.Find ("Child/Title").GetComponent<UILabel> ().text = GameManager.Instance.getString (getStageTitle (stage));
						StagePopup.transform.Find ("Child/Text").GetComponent<UILabel> ().text = GameManager.Instance.getString (getStageText (stage));
				}
		}

		string getStageTitle (int stage)
		{
				string rt = string.Empty;
				// Returns a title key for getString. Stages outside 1 to 10 give an empty string.
				switch (stage) {
				case 1:
						rt = "Devil's forest";
						break;
				case 2:
						rt = "City of ruins";
						break;
				case 3:
						rt = "Dark swamp";
						break;
				case 4:
						rt = "The contaminated forest";
						break;
				case 5:
						rt = "Forest of dwarf";
						break;
				case 6:
						rt = "Forgotten battlefield";
						break;
				case 7:
						rt = "City of the dead";
						break;
				case 8:
						rt = "Blue forest";
						break;
				case 9:
						rt = "Red forest";
						break;
				case 10:
						rt = "Black forest";
						break;
				}
				return rt;		
		}

		string getStageText (int stage)
		{
				string rt = string.Empty;
				// Returns a description key for getString. Stages outside 1 to 10 give an empty
				// string.
				switch (stage) {
				case 1:
						rt = "Please note the man called the devil.";
						break;
				case 2:
						rt = "The whole city has been burned.";
						break;
				case 3:
						rt = "Nobody came back alive from dark swamp.";
						break;
				case 4:
						rt = "All organisms are contaminated.";
						break;
				case 5:
						rt = "There are rumors that the Dwarf clan live arouond here.";
						break;
				case 6:
						rt = "The soldiers are guarding a huge something.";
						break;
				case 7:
						rt = "The ghosts are floating around.";
						break;
				case 8:
						rt = "The unsealed Blue Dragon lives.";
						break;
				case 9:
						rt = "A more powerful dragon lives in the forest dyed in red blood.";
						break;
				case 10:
						rt = "The black aura is unusually high.";
						break;
				}
				return rt;		
		}
}
