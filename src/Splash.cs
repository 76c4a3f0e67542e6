/*
 * Controls the title screen. Awake decides which buttons show; Start plays the music and the intro
 * animation once per session. BtnClick dispatches on the clicked object's name to scene loads,
 * popups, and native calls. Restart wipes saved data but keeps a randomly reduced copy of the
 * stores, which collectStores may add back later. calculateScore weights the current stores with
 * speed and power.
 */
using UnityEngine;
using System.Collections.Generic;

public class Splash : MonoBehaviour {
	
	public GameObject Reset;
	public GameObject ReStartPopUp;

	public GameObject Soundpopup;
	public GameObject settingPopup;

	public GameObject World;
	public GameObject Space;

	public GameObject DebugObject;
	public GameObject Mask_ani;
	public UI2DSprite tilteImage;

	public UILabel DebugText;
	public UILabel Launguagetext;
	
	/// <summary>
	/// Keys must match GameManager's language value and the names of the language buttons; the
	/// indexer throws on any other name.
	/// </summary>
	Dictionary<string,string> supportlaunguage = new Dictionary<string, string>(){
		{"English","english"},
		{"Chinese","简体中文"},
		{"French","français"},
		{"German","deutsch"},
		{"Italian","italiano"},
		{"Japanese","日本語"},
		{"Korean","한국어"},
		{"Norwegian","norsk"},
		{"Polish","polski"},
		{"Portuguese","português"},
		{"Russian","русский"},
		{"Spanish","español"},
		{"Swedish","svenska"},
		{"Turkish","türkçe"},
		{"Ukrainian","українська"},
		{"Vietnamese","tiếng việt"} 
	};

	/// <summary>
	/// Order matters: calculateScore pairs each entry with a weight by position, and the type picks
	/// the divisor range in randGen.
	/// </summary>
	public static List<storeParam> storesMap = new List<storeParam>(){
		new storeParam(){store="wood",type="g"},
		new storeParam(){store="fur",type="g"},
		new storeParam(){store="meat",type="g"},
		new storeParam(){store="iron",type="g"},
		new storeParam(){store="coal",type="g"},
		new storeParam(){store="sulphur",type="g"},
		new storeParam(){store="steel",type="g"},
		new storeParam(){store="cured meat",type="g"},
		new storeParam(){store="scales",type="g"},
		new storeParam(){store="teeth",type="g"},
		new storeParam(){store="leather",type="g"},
		new storeParam(){store="bait",type="g"},
		new storeParam(){store="torch",type="g"},
		new storeParam(){store="cloth",type="g"},
		new storeParam(){store="bone spear",type="w"},
		new storeParam(){store="iron sword",type="w"},
		new storeParam(){store="steel sword",type="w"},
		new storeParam(){store="bayonet",type="w"},
		new storeParam(){store="rifle",type="w"},
		new storeParam(){store="laser rifle",type="w"},
		new storeParam(){store="bullets",type="a"},
		new storeParam(){store="energy cell",type="a"},
		new storeParam(){store="grenade",type="a"},
		new storeParam(){store="bolas",type="a"}
	};
	
	void Awake(){
		Mask_ani.SetActive(true);
		// The Reset button is shown only when the saved game holds a "start" key.
		if(!GameManager.Instance.game.ContainsKey("start")){
			Reset.SetActive(false);
		}else{
			Reset.SetActive(true);
		}
		
		DebugObject.SetActive(false);
		World.SetActive(false);
		Space.SetActive(false);
	}
	void Start(){
		AudioClip title_sound = (AudioClip)Resources.Load("Sounds/title_end_bgm", typeof(AudioClip));
		GameManager.Instance.Bg_sound(title_sound);

		// title_ani limits the animated intro to the first time this scene opens; later visits set
		// the final state directly.
		if(GameManager.Instance.title_ani==false){
		// The mask grows to 30 times its size over 1.8 seconds and is then destroyed, while the
		// title fades and bounces in after 0.8 seconds.
		Holoville.HOTween.HOTween.To(Mask_ani.transform,1.8f,
		                             new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(30,30,1)).Ease(Holoville.HOTween.EaseType.EaseInQuad).OnComplete(
		                             	delegate() {
										Destroy(Mask_ani);
		                             }));
		Holoville.HOTween.HOTween.To(tilteImage,0.8f,
		                             new Holoville.HOTween.TweenParms().Prop("alpha", 1).Ease(Holoville.HOTween.EaseType.Linear).Delay(0.8f));
			UI2DSprite Imageobj = Mask_ani.transform.Find("round").GetComponent<UI2DSprite>();
		Holoville.HOTween.HOTween.To(Imageobj,0.8f,
		                             new Holoville.HOTween.TweenParms().Prop("alpha", 0).Delay(1.3f));
		Holoville.HOTween.HOTween.To(tilteImage.transform,0.8f,
		                             new Holoville.HOTween.TweenParms().Prop("localScale", Vector3.one).Ease(Holoville.HOTween.EaseType.EaseOutBounce).Delay(0.8f));
		GameManager.Instance.title_ani=true;
		}else{
			tilteImage.transform.localScale = Vector3.one;
			tilteImage.alpha = 1;
			Destroy(Mask_ani);
		}
	}
	void OnDisable(){
		GameManager.Instance.BgAudio.Stop();
	}
	
	public void BtnClick(GameObject obj){
		switch(obj.name){
		case "Play":
			// Frees unused assets and memory before loading the next scene: "Game" when a save
			// exists, otherwise "Intro".
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
			if (GameManager.Instance.game.ContainsKey("start"))
	            Application.LoadLevel("Game");
			else
				Application.LoadLevel("Intro");
			break;
		case "Reset":
				ReStartPopUp.SetActive(true);
				UIPopup popup = ReStartPopUp.GetComponent<UIPopup>();
				popup.OnYesCallback = Restart;
				// The popup's Yes action calls Restart.
				popup.objectdestoy = false;
			break;
		case "sound":
			Soundpopup.SetActive(true);
			break;			
		case "World":
			Application.LoadLevel("Map");			
			break;
		case "Space":
			Application.LoadLevel("Space");			
			break;
		case "Debug":
			GameManager.Instance.debugMode = !GameManager.Instance.debugMode;
			if(GameManager.Instance.debugMode){
				// Turning debug mode on also sets highstage to 10; turning it off leaves highstage
				// unchanged.
				GameManager.Instance.highstage=10;
				DebugText.text = "On";
			}else{
				DebugText.text = "Off";
			}
			break;
		case "Settings":
			settingPopup.SetActive(true);
			Launguagetext.text = supportlaunguage[GameManager.Instance.Launguage];
			break;
		case "shop":
			GameObject ShopPopup = (GameObject)Instantiate(Resources.Load ("Prefabs/Shop_Popup"));
			ShopPopup.name = "Shop_Popup";
			ShopPopup.transform.parent = this.transform;
    		// Parents the shop popup to this object at z -20 with unit scale.
    		ShopPopup.transform.localPosition = new Vector3(0,0,-20);
    		ShopPopup.transform.localScale = new Vector3(1,1,1);
			break;
		case "achivement":
			GameManager.Instance.ToMobileNative("achievements",string.Empty);
			break;
		case "leaderboard":
			GameManager.Instance.ToMobileNative("leaderboards",string.Empty);
			break;
		}		
	}
		
	void settingInactive(){
		settingPopup.SetActive(false);						
	}
	
	void launguageSelect(GameObject obj){
		// The clicked button's name becomes the language key, so it must exist in
		// supportlaunguage.
		GameManager.Instance.Launguage = obj.transform.name;
		Launguagetext.text = supportlaunguage[GameManager.Instance.Launguage];
		EncryptedPlayerPrefs.SetString("Launguage",GameManager.Instance.Launguage);
		GameManager.Instance.lanuageInit();		
		// Every LocalText receives langChange and retranslates its label.
		Utils.BroadcastAll("langChange");
	}
	
	void Restart(GameObject obj){
		GameManager.Instance.ToMobileNative("flurry","reset");
		// The reduced stores are captured before DeleteAll, then saved again afterwards as
		// previousstores.
		Dictionary<string, float> previousstores = getStores(true);
		
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();		
		GameManager.Instance.resetValue();
		EncryptedPlayerPrefs.SetString("previousstores", Json.Serialize(previousstores));
		
		Reset.SetActive(false);
	}

	public static Dictionary<string, float> getStores(bool reduce){
		Dictionary<string, float> stores = new Dictionary<string, float>();
		foreach(storeParam param in storesMap){
			// With reduce set, each amount is divided by a random divisor; 90 wood divided by 9
			// leaves 10.
			stores.Add(param.store, GameManager.Instance.getStore(param.store) / (reduce ? randGen(param.type) : 1f));
		}
		return stores;
	}

	public static void collectStores(){
		// Returns early when Random.value exceeds 0.7, so stores are restored with a probability
		// of about 70%.
		if(Random.value > 0.7f) return;

		Dictionary<string, float> previous = new Dictionary<string, float>();
		Dictionary<string, object> saved = Json.Deserialize(EncryptedPlayerPrefs.GetString("previousstores","{}")) as Dictionary<string, object>;
		foreach(string key in saved.Keys){
			// The JSON parser returns whole numbers as long and others as double, so both are
			// converted to float.
			if(saved[key] is long){
				previous.Add(key, (float)(long)saved[key]);
			}else{
				previous.Add(key, (float)(double)saved[key]);
			}
		}

		if(previous.Count > 0){
			Dictionary<string, float> collected = new Dictionary<string, float>();
			foreach(storeParam param in storesMap){
				// The indexer throws if the saved data lacks any store in storesMap.
				collected.Add(param.store, previous[param.store]);
			}
			foreach(KeyValuePair<string, float> pair in collected){
				if(GameManager.Instance.stores.ContainsKey(pair.Key)){
					GameManager.Instance.stores[pair.Key] += pair.Value;
				}else{
					GameManager.Instance.stores.Add(pair.Key, pair.Value);
				}
				// Restored totals are clamped at zero.
				if(GameManager.Instance.stores[pair.Key] < 0f){
					GameManager.Instance.stores[pair.Key] = 0f;
				}
			}
			previous.Clear();
			// Clearing the saved copy limits a restore to once per reset.
			EncryptedPlayerPrefs.SetString("previousstores", "{}");
		}
	}

	public static float calculateScore(){
		Dictionary<string, float> stores = getStores(false);
		float score = 0f;
		// 24 weights for the 24 stores; this relies on the dictionary listing keys in the order
		// storesMap added them.
		float[] weights = new float[]{1f,1.5f,1f,2f,2f,3f,3f,2f,2f,2f,2f,1.5f,1f,1f,10f,30f,50f,100f,150f,150f,3f,3f,5f,4f};
		int index = 0;
		foreach(string key in stores.Keys){
			score += stores[key] * weights[index];
			index++;
		}
		// Speed and power count 10 each before the final 0.1 scale; speed 2 adds 2 to the score.
		score += GameManager.Instance.getGame("speed") * 10;
		score += GameManager.Instance.getGame("power") * 10;
		return score * 0.1f;
	}

	static float randGen(string storeType){
		float value;
		switch(storeType){
		case "g":
			// The integer Range excludes 10, giving 0 to 9; zero becomes 1 below, so the divisor
			// is 1 to 9.
			value = Random.Range(0,10);
			break;
		case "w":
			// Integer division gives 0 to 4, so the divisor is 1 to 4 after zero is replaced.
			value = Mathf.Floor(Random.Range(0,10) / 2);
			break;
		case "a":
			// A product of two draws from 0 to 9, up to 81; 3 times 4 gives 12, turning 120
			// bullets into 10.
			value = Mathf.Ceil(Random.Range(0,10) * Mathf.Ceil(Random.Range(0,10)));
			break;
		default:
			return 1f;
		}
		if(value != 0f){
			return value;
		}
		return 1f;
	}

}
