using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The one game state, made with its GameObject on first use and kept across scenes. The state is
/// loaded there, so any Awake can read it, and saved whenever it changes: "game" and "stolen" in
/// PlayerPrefs as the thief event writes them, "outfit" and "Launguage" in EncryptedPlayerPrefs,
/// and stores, buildings, workers, perks and character in PlayerPrefs under their own names.
/// </summary>
public class GameManager : MonoBehaviour {

	static GameManager instance;

	public static GameManager Instance {
		get {
			if(instance == null){
				GameObject go = new GameObject("GameManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<GameManager>();
				instance.init();
			}
			return instance;
		}
	}

	public Dictionary<string, int> game;
	public Dictionary<string, float> stores;
	public Dictionary<string, float> outfit;
	public Dictionary<string, int> perks;
	public Dictionary<string, int> workers;
	public Dictionary<string, int> buildings;
	public Dictionary<string, int> character;
	public Dictionary<string, float> stolen;
	public List<object> map = new List<object>();
	public List<object> mask = new List<object>();

	public GameScene gameScene;
	public ActiveModule activeModule = ActiveModule.Room;
	public int currentstage = 1;
	public int highstage = 1;
	// 1 means the button was ready when the room was left.
	public float light_progress = 1f, wood_progress = 1f, trap_progress = 1f;
	public bool makeCooldown;
	public bool title_ani;
	public bool debugMode;

	public string Launguage = "English";
	Dictionary<string, string> strings = new Dictionary<string, string>();

	public AudioSource BgAudio;
	public AudioSource[] EffectAudios;
	int nextEffect;

	// The crystals each product id buys; Shop's rows item1, item2... buy PID[0], PID[1]...
	public string[] PID = { "crystal_100", "crystal_550", "crystal_1200", "crystal_3000" };
	int[] crystals = { 100, 550, 1200, 3000 };

	// The JSON last written for each saved key, so only changes are written.
	Dictionary<string, string> savedJson = new Dictionary<string, string>();

	void init(){
		BgAudio = gameObject.AddComponent<AudioSource>();
		EffectAudios = new AudioSource[4];
		for(int i = 0; i < EffectAudios.Length; i++){
			EffectAudios[i] = gameObject.AddComponent<AudioSource>();
		}
		load();
		Launguage = EncryptedPlayerPrefs.GetString("Launguage", "English");
		lanuageInit();
	}

	void load(){
		game = read("game", false, System.Convert.ToInt32);
		stores = read("stores", false, System.Convert.ToSingle);
		outfit = read("outfit", true, System.Convert.ToSingle);
		perks = read("perks", false, System.Convert.ToInt32);
		workers = read("workers", false, System.Convert.ToInt32);
		buildings = read("buildings", false, System.Convert.ToInt32);
		character = read("character", false, System.Convert.ToInt32);
		stolen = read("stolen", false, System.Convert.ToSingle);
		// A new install starts with music and effects on.
		game.TryAdd("music", 1);
		game.TryAdd("effect", 1);
		currentstage = game.GetValueOrDefault("currentstage", 1);
		highstage = game.GetValueOrDefault("highstage", 1);
		BgAudio.mute = getGame("music") <= 0;
		for(int i = 0; i < EffectAudios.Length; i++){
			EffectAudios[i].mute = getGame("effect") <= 0;
		}
	}

	Dictionary<string, T> read<T>(string key, bool encrypted, System.Func<object, T> convert){
		string json = encrypted ? EncryptedPlayerPrefs.GetString(key, "{}") : PlayerPrefs.GetString(key, "{}");
		savedJson[key] = json;
		Dictionary<string, T> d = new Dictionary<string, T>();
		Dictionary<string, object> o = Json.Deserialize(json) as Dictionary<string, object>;
		if(o != null){
			foreach(KeyValuePair<string, object> pair in o) d[pair.Key] = convert(pair.Value);
		}
		return d;
	}

	/// <summary>
	/// Callers also write the dictionaries directly, so this runs after every frame as well as
	/// after every change made here.
	/// </summary>
	void save(){
		write("game", game, false);
		write("stores", stores, false);
		write("outfit", outfit, true);
		write("perks", perks, false);
		write("workers", workers, false);
		write("buildings", buildings, false);
		write("character", character, false);
		write("stolen", stolen, false);
	}

	void write(string key, object data, bool encrypted){
		string json = Json.Serialize(data);
		string old;
		if(savedJson.TryGetValue(key, out old) && old == json) return;
		savedJson[key] = json;
		if(encrypted) EncryptedPlayerPrefs.SetString(key, json);
		else PlayerPrefs.SetString(key, json);
	}

	void LateUpdate(){
		save();
	}

	void OnApplicationQuit(){
		save();
	}

	/// <summary>
	/// Shows the new counts in the Game scene's tables (each only while it is visible) and the
	/// build buttons. The builder popup is refreshed by its own build, buy and event calls.
	/// </summary>
	void showChange(){
		save();
		if(gameScene == null) return;
		gameScene.updateStoresView("village");
		gameScene.updateStoresView("stores");
		gameScene.updateStoresView("weapons");
		gameScene.updateStoresView("perks");
		// Checked only until the first button shows, as each check posts an unbuilt item's line;
		// later the popups and Start check them.
		if(!gameScene.buildBtn.activeSelf) gameScene.refreshBuildButtons();
	}

	public int getGame(string key){
		return game.GetValueOrDefault(key);
	}

	public void setGame(string key, int value){
		game[key] = value;
		save();
	}

	public void addGame(string key, int value){
		game[key] = getGame(key) + value;
		// Arrivals and deaths show in the village header at once.
		if(key == "population") showChange(); else save();
	}

	public float getStore(string key){
		return stores.GetValueOrDefault(key);
	}

	public void addStore(string key, float value){
		stores[key] = getStore(key) + value;
		showChange();
	}

	public void addStoreM(Dictionary<string, float> items){
		foreach(KeyValuePair<string, float> pair in items){
			stores[pair.Key] = getStore(pair.Key) + pair.Value;
		}
		showChange();
	}

	/// <summary>
	/// The amounts are negative. Only what the store holds is taken, and what was taken is
	/// added to stolen: -10 wood with 4 in store takes 4.
	/// </summary>
	public void addStolen(Dictionary<string, float> items){
		foreach(KeyValuePair<string, float> pair in items){
			float have = getStore(pair.Key);
			float take = Mathf.Min(have, -pair.Value);
			if(take <= 0f) continue;
			stores[pair.Key] = have - take;
			stolen[pair.Key] = stolen.GetValueOrDefault(pair.Key) + take;
		}
		showChange();
	}

	public float getOutfit(string key){
		return outfit.GetValueOrDefault(key);
	}

	public void addOutfit(string key, float value){
		outfit[key] = getOutfit(key) + value;
		save();
	}

	public int getBuilding(string key){
		return buildings.GetValueOrDefault(key);
	}

	public void addBuilding(string key, int value){
		buildings[key] = getBuilding(key) + value;
		showChange();
	}

	public void addWoker(string key, int value){
		workers[key] = workers.GetValueOrDefault(key) + value;
		save();
		// The rows are rebuilt with a coroutine, which needs the outside view active.
		if(gameScene != null && gameScene.outsideCode.gameObject.activeInHierarchy){
			gameScene.outsideCode.updateWorkersView();
		}
	}

	public void addPerk(string name){
		perks.TryAdd(name, 1);
		showChange();
	}

	public int getCharacter(string key){
		return character.GetValueOrDefault(key);
	}

	public void addCharacter(string key, int value){
		character[key] = getCharacter(key) + value;
		save();
	}

	/// <summary>
	/// Buildings count in buildings, everything else in stores.
	/// </summary>
	public float num(string thing, ItemCraftable craft){
		if(craft.type == "building") return getBuilding(thing);
		return getStore(thing);
	}

	/// <summary>
	/// Wipes the state in memory after the saved data was deleted. The sound settings and the
	/// language are kept and saved again.
	/// </summary>
	public void resetValue(){
		int music = getGame("music"), effect = getGame("effect");
		game.Clear();
		game["music"] = music;
		game["effect"] = effect;
		stores.Clear();
		outfit.Clear();
		perks.Clear();
		workers.Clear();
		buildings.Clear();
		character.Clear();
		stolen.Clear();
		map = new List<object>();
		mask = new List<object>();
		currentstage = 1;
		highstage = 1;
		light_progress = wood_progress = trap_progress = 1f;
		makeCooldown = false;
		activeModule = ActiveModule.Room;
		savedJson.Clear();
		save();
		EncryptedPlayerPrefs.SetString("Launguage", Launguage);
	}

	/// <summary>
	/// Loads Strings/&lt;Launguage&gt;: one "key TAB text" a line, \n for a line break. English needs
	/// no table, because the keys are the English text.
	/// </summary>
	public void lanuageInit(){
		strings.Clear();
		TextAsset table = Resources.Load("Strings/" + Launguage, typeof(TextAsset)) as TextAsset;
		if(table == null) return;
		foreach(string line in table.text.Split('\n')){
			int tab = line.IndexOf('\t');
			if(tab <= 0) continue;
			strings[line.Substring(0, tab)] = line.Substring(tab + 1).TrimEnd('\r').Replace("\\n", "\n");
		}
	}

	/// <summary>
	/// A key with no entry is shown as it is.
	/// </summary>
	public string getString(string key){
		string s;
		if(key != null && strings.TryGetValue(key, out s)) return s;
		return key;
	}

	public void Bg_sound(AudioClip clip){
		BgAudio.clip = clip;
		BgAudio.loop = true;
		BgAudio.Play();
	}

	/// <summary>
	/// Effects take the sources in turn, so a few can sound together.
	/// </summary>
	public void Effect_sound(AudioClip clip){
		if(clip == null) return;
		AudioSource source = EffectAudios[nextEffect];
		nextEffect = (nextEffect + 1) % EffectAudios.Length;
		source.clip = clip;
		source.Play();
	}

	public void Effect_soundStop(){
		for(int i = 0; i < EffectAudios.Length; i++){
			EffectAudios[i].Stop();
		}
	}

	public void Btn_sound(){
		Effect_sound((AudioClip)Resources.Load("Sounds/btn", typeof(AudioClip)));
	}

	/// <summary>
	/// The message lives on this object, so it stays through a scene load, for three seconds.
	/// </summary>
	public void showAchievmentPopup(string msg){
		GameObject popup = new GameObject("achievement");
		popup.transform.parent = transform;
		popup.AddComponent<UILabel>().text = getString(msg);
		StartCoroutine(Timer.Start(3f, false, () => {
			Destroy(popup);
		}));
	}

	/// <summary>
	/// The rating prompt is the phone's; it is asked for once.
	/// </summary>
	public void showRatingPopup(){
		addGame("rating", 1);
		ToMobileNative("rating", string.Empty);
	}

	public void ToMobileNative(string type, string value){
		MobileNative.Send(type, value);
	}

	/// <summary>
	/// The native layer's answer, "TYPE|value". "BILLING|&lt;product id&gt;" adds that product's
	/// crystals; any billing answer then tells the shop, which releases its waiting overlay.
	/// </summary>
	public void FromNative(string msg){
		string[] parts = msg.Split('|');
		if(parts[0] != "BILLING" || parts.Length < 2) return;
		int index = System.Array.IndexOf(PID, parts[1]);
		if(index < 0){
			Utils.BroadcastAll("updateInAppGold", "error");
			return;
		}
		addGame("goldnum", crystals[index]);
		Utils.BroadcastAll("updateInAppGold", "ok");
	}
}
