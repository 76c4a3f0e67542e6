/*
 * Loads a stage's encounter and building data from XML text assets, keeps the tile map and
 * fog-of-war mask of the exploration map, and applies the rules for moving around it: lighting,
 * roads, supplies, danger and returning home. getStageData fills Encounters (random fights gated
 * by distance and terrain) and Setpieces (multi-scene buildings keyed by building name), and
 * readMap must run first so MAP_WIDTH and the map list exist for the tile lookups those events
 * use. Map, mask and outfit live on GameManager.Instance and are written to EncryptedPlayerPrefs
 * under per-stage keys. Position is the static curPos, so the static helpers and every event's
 * isAvailable closure read the current tile when they are called. Several methods cast this to
 * WorldScene, so the component must be that subclass.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;
using System.Globalization;

public class OTTile {
	public int index;
	public int gid;
	public string name;
}

[System.Serializable]
public class OTTileSet {
	public string name;
	public IVector2 tileSize;
	public IVector2 imageSize;
	public Vector2 tilesXY;
	public int firstGid;
	public int margin;
	public int spacing;
	public int idx;
	
}

[System.Serializable]
public class OTTileMapLayer {
	public string name;
	public IVector2 layerSize;
	public int[] tiles = new int[0];
	public string[] names = new string[0];
	
}

/// <summary>
/// Integer 2D coordinate used for tile positions; Equals compares both components, and the string
/// operator lets "pos" + v produce text such as "pos(3,4)".
/// </summary>
[System.Serializable]
public struct IVector2 {
	public int x;
	public int y;
	
	public IVector2( int x , int y ) {
		this.x = x;
		this.y = y;
	}
	
	public static IVector2 zero {
		get { return new IVector2(0, 0); }
	}
	
	public Vector2 toVector2() {
		return new Vector2(x,y);
	}
	
	public bool Equals(IVector2 iv) {
		return iv.x == x && iv.y == y;
	}
	/// <summary>
	/// Only defined with a string on the left, so it formats a coordinate into a message rather
	/// than adding vectors.
	/// </summary>
	public static string operator +(string s, IVector2 v) {
        return s+"("+v.x+","+v.y+")";
	}
	
}

public class World : MonoBehaviour {
	public TileMap tileMap;
	
    /// <summary>
    /// Filled by the terrain pass of getStageData, one single-scene combat event per &lt;t&gt;
    /// element.
    /// </summary>
    protected List<EventParam> Encounters = new List<EventParam>();
	/// <summary>
	/// Filled by the building pass of getStageData; Dictionary.Add means a building name repeated
	/// in the file throws.
	/// </summary>
	protected Dictionary<string,EventParam> Setpieces = new Dictionary<string,EventParam>();
	public static int BASE_WATER = 10;
	private int LIGHT_RADIUS = 2;
	public int MOVES_PER_FOOD = 2;
	public int MOVES_PER_WATER = 1;
	public float FIGHT_CHANCE = 0.2f;
	private int BASE_HEALTH = 10;
	private float BASE_HIT_CHANCE = 0.8f;
	private int MEAT_HEAL = 8;
	private int MEDS_HEAL = 20;
	public int FIGHT_DELAY = 3;

	/// <summary>
	/// Direction offsets as {dx, dy}; y grows downward, so north is -1 in y.
	/// </summary>
	public static int[] NORTH = new int[] { 0, -1 };
	public static int[] SOUTH = new int[] { 0, 1 };
	public static int[] WEST = new int[] { -1, 0 };
	public static int[] EAST = new int[] { 1, 0 };
	/// <summary>
	/// Starts empty and nothing in this class adds to it.
	/// </summary>
	public Dictionary<string, tileParam> LANDMARKS = new Dictionary<string, tileParam>{};

	public static IVector2 VILLAGE_POS;
	public static int MAP_WIDTH;
	public static int MAP_HEIGHT;
	public static int TILE_SIZE = 64;
	public bool sulphurmine = false;
	public bool ironmine = false;
	public bool coalmine = false;
	public bool dragon = false;
	public bool danger = false;

	/* State Variables */
	public static IVector2 curPos = IVector2.zero;
	public int water = 0;
	public int foodMove;
	public int waterMove;
	public int health = 0;
	public int fightMove = 0;
	public bool starvation = false;
	public bool thirst = false;
	public bool dead = false;
	public bool won = false;
	public string activeScene;

	/* Controls */
	public bool keyLock = false;
	public Timer _enemyAttackTimer = null;
	public float _FIGHT_SPEED = 0.1f;
	public float _EAT_COOLDOWN = 5f;
	public float _MEDS_COOLDOWN = 7f;
	public float STUN_DURATION = 4f;
	public bool b_drawRoad = false;

	/// <summary>
	/// lightmask must hold MAP_WIDTH*MAP_HEIGHT entries before lightMap runs; it is reset there but
	/// not sized.
	/// </summary>
	public List<bool> usedOutposts = new List<bool>();
	public List<EventParam> eventStack = new List<EventParam>();
	public List<GameObject> tileList = new List<GameObject>();
	public List<bool> lightmask = new List<bool>();

	/// <summary>
	/// Damage is a string so that bolas can carry "stun" instead of a number; ranged entries carry
	/// a cost map naming an item and an amount.
	/// </summary>
	public static Dictionary<string, weaponParam> Weapons = new Dictionary<string, weaponParam>{
		{"fists", new weaponParam(){verb="punch",type="unarmed", damage="1", cooldown=2}},
		{"bone spear", new weaponParam(){verb="stab", type="melee", damage="2",cooldown=2}},
		{"iron sword", new weaponParam(){verb="swing", type="melee", damage="4",cooldown=2}},
		{"steel sword", new weaponParam(){verb="slash", type="melee", damage="6",cooldown=2}},
		{"bayonet", new weaponParam(){verb="thrust", type="melee", damage="8",cooldown=2}},
		{"rifle", new weaponParam(){verb="shoot", type="ranged", damage="5", cooldown=1, cost=new Dictionary<string, float>{{"bullets",1}}}},
		{"laser rifle", new weaponParam(){verb="blast", type="ranged", damage="8", cooldown=1, cost=new Dictionary<string, float>{{"energy cell",1}}}},
		{"grenade", new weaponParam(){verb="lob", type="ranged", damage="15",cooldown=5, cost=new Dictionary<string, float>{{"grenade",1}}}},
		{"bolas", new weaponParam(){verb="tangle", type="ranged", damage="stun", cooldown=1, cost=new Dictionary<string, float>{{"bullets",1}}}},
	};
	
	/// <summary>
	/// Maps a terrain name from the data files to the first-character symbol used in the map; any
	/// other name gives an empty string, so an event naming it never matches getTerrain.
	/// </summary>
	public string getTerrainSymbol(string t)
	{
		switch (t) {
				case "FOREST":
				return ";";
				case "BARRENS":
				return ".";
				
				case "FIELD":
				return ",";
				default:
				return string.Empty;
				}
		
		
	
	}
	/// <summary>
	/// Substring match, so any enemy name containing soldier, sniper or commando counts as ranged.
	/// </summary>
	public bool israngedEnemy(string e){
		if (e.Contains("soldier")||e.Contains("sniper")||e.Contains("commando")){
				return true;
				}
		return false;
		}
	/// <summary>
	/// Two passes over stage-specific text assets: terrain_&lt;stage&gt; becomes Encounters and
	/// building_&lt;stage&gt; becomes Setpieces; a parse failure shows a popup naming the file and
	/// entry, then rethrows.
	/// </summary>
	public void getStageData(){
		
		
			string datadocPath="Map/terrain_"+GameManager.Instance.currentstage.ToString();
		
		TextAsset textdata = (TextAsset) Resources.Load(datadocPath, typeof(TextAsset));
		// Entity resolution is switched off before reading; the first pass only acts on elements
		// named t, in any case.
		using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(new System.IO.StringReader(textdata.text)))
		{
				reader.XmlResolver = null;
				while (reader.Read())
						{
						if (reader.NodeType== System.Xml.XmlNodeType.Element && reader.Name.ToLower().Equals("t"))
								{
								EventParam _eventParam = new EventParam();
								_eventParam.title = reader.GetAttribute("title");
								try{
								float min = 0;
								float max = 0;
								string terrain=string.Empty;
								string isavail = reader.GetAttribute("isAvailable");
								// isAvailable looks like "min=2&max=10&terrain=FOREST"; each
								// &-part is matched by substring and its value taken after '='.
								string[] _isAvailable = isavail.Split('&');
								for(int i =0;i<_isAvailable.Length;i++){
								if (_isAvailable[i].Contains("min")){min=float.Parse(_isAvailable[i].Split('=')[1], CultureInfo.InvariantCulture);}
								if (_isAvailable[i].Contains("max")){max=float.Parse(_isAvailable[i].Split('=')[1], CultureInfo.InvariantCulture);}
								if (_isAvailable[i].Contains("terrain")){terrain=_isAvailable[i].Split('=')[1];}
								
								}
								// Captures min, max and terrain, but distance and terrain are read
								// each time the lambda runs. Example: min=2, max=10, FOREST is
								// true at distance 3 to 10 on a tile starting with ';', false at
								// exactly 2.
								_eventParam.isAvailable = () => {return (getDistance() > min && getDistance() <=max && getTerrain()==getTerrainSymbol(terrain));};
								_eventParam.scenes = new Dictionary<string,scenesParam>();
								// Every terrain entry must have damage, hit, attackDelay and
								// health; a missing or unparsable one throws and lands in the
								// catch popup.
								scenesParam _scene = new scenesParam{combat = true, enemy =reader.GetAttribute("enemy"),deathMessage =reader.GetAttribute("deathMessage"),damage= int.Parse(reader.GetAttribute("damage")), hit = float.Parse(reader.GetAttribute("hit"), CultureInfo.InvariantCulture),attackDelay = float.Parse(reader.GetAttribute("attackDelay"), CultureInfo.InvariantCulture), health = int.Parse(reader.GetAttribute("health")), notification = reader.GetAttribute("notification"),loot = new Dictionary<string,lootParam>() };
								_scene.ranged = israngedEnemy(_scene.enemy);
								string loot= reader.GetAttribute("loot");
								// Loot is one item per line, as "name:min=1&max=3&chance=0.5"; a
								// line without ':' makes index 1 fail and a repeated name makes
								// Add throw.
								string[] _loot = loot.Split('\n');
								
								for(int i = 0;i<_loot.Length;i++){
								
								string[] _lootparams = _loot[i].Split(':');
								lootParam _lootparam= new lootParam();
								string[] _lootrange = _lootparams[1].Split('&');
								for(int j =0;j<_lootrange.Length;j++){
								if (_lootrange[j].Contains("min")){_lootparam.min=float.Parse(_lootrange[j].Split('=')[1], CultureInfo.InvariantCulture);}
								if (_lootrange[j].Contains("max")){_lootparam.max=float.Parse(_lootrange[j].Split('=')[1], CultureInfo.InvariantCulture);}
								if (_lootrange[j].Contains("chance")){_lootparam.chance=float.Parse(_lootrange[j].Split('=')[1], CultureInfo.InvariantCulture);}
								
								}
								_scene.loot.Add(_lootparams[0],_lootparam);
								
								
								}
								_eventParam.scenes.Add("start",_scene);
								Encounters.Add(_eventParam);
								}catch(Exception){
								GameObject _popup = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/YesNoPopUp"));
								Vector3 _localPosition = _popup.transform.localPosition; 
								_popup.transform.parent = Camera.main.transform;
								_popup.transform.localScale = Vector3.one;
								_popup.transform.localPosition= _localPosition;
								(_popup.transform.Find("Child/Label")).GetComponent<UILabel>().text="Error : "+"terrain_"+GameManager.Instance.currentstage.ToString()+".xml\n"+" title:"+_eventParam.title;
								// Rethrown after the popup, so the building pass never runs once a
								// terrain entry fails.
								throw;
								}
								}
						}
				
				
				}
		
		
		datadocPath="Map/building_"+GameManager.Instance.currentstage.ToString();
		
		textdata = (TextAsset) Resources.Load(datadocPath, typeof(TextAsset));
			using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(new System.IO.StringReader(textdata.text)))
		{
				reader.XmlResolver = null;
				
				// State of the building being assembled: one with a building attribute starts a
				// new set piece, and following elements without it add scenes to it.
				EventParam _eventparam = null;
				string _building = null;
				while (reader.Read())
						{
						if (reader.NodeType== System.Xml.XmlNodeType.Element && reader.Name.ToLower().Equals("t"))
						{
								string building = reader.GetAttribute("building");
								if (building !=null)
										{

										// The finished previous building is stored only when the
										// next one starts; the last is stored after the loop. This
										// Add is outside the try, so a duplicate name throws
										// without the popup.
										if(_eventparam != null && _building != null  )
										{
										Setpieces.Add(_building, _eventparam);
										}
										_building = building;
										_eventparam = new EventParam{title = reader.GetAttribute("title"),scenes = new Dictionary<string,scenesParam>() };
										}
								
								scenesParam _scene = new scenesParam();
								string scene = reader.GetAttribute("scene");		
						
								
									try{	
										string text = reader.GetAttribute("text");
										// Scene text splits on newlines into separate paragraphs.
										if (text != null){_scene.text=text.Split('\n');}
										_scene.notification= reader.GetAttribute("notification");
										_scene.enemy = reader.GetAttribute("enemy");
										// A scene is a fight only if it names an enemy, and then
										// the four combat attributes are required.
										if (_scene.enemy != null)
										{
												_scene.combat = true;
												_scene.ranged = israngedEnemy(_scene.enemy);
												_scene.damage= int.Parse(reader.GetAttribute("damage"));
												_scene.hit = float.Parse(reader.GetAttribute("hit"), CultureInfo.InvariantCulture);
												_scene.attackDelay=float.Parse(reader.GetAttribute("attackDelay"), CultureInfo.InvariantCulture);
												_scene.health=int.Parse(reader.GetAttribute("health"));
										}
										string loot= reader.GetAttribute("loot");
										if (loot!=null)
										{
										_scene.loot = new Dictionary<string,lootParam>();
										
										
										string[] _loot = loot.Split('\n');
										
										for(int i = 0;i<_loot.Length;i++){
										
										string[] _lootparams = _loot[i].Split(':');
										lootParam _lootparam= new lootParam();
										string[] _lootrange = _lootparams[1].Split('&');
										for(int j =0;j<_lootrange.Length;j++){
										if (_lootrange[j].Contains("min")){_lootparam.min=float.Parse(_lootrange[j].Split('=')[1], CultureInfo.InvariantCulture);}
										if (_lootrange[j].Contains("max")){_lootparam.max=float.Parse(_lootrange[j].Split('=')[1], CultureInfo.InvariantCulture);}
										if (_lootrange[j].Contains("chance")){_lootparam.chance=float.Parse(_lootrange[j].Split('=')[1], CultureInfo.InvariantCulture);}
										
										}
										_scene.loot.Add(_lootparams[0],_lootparam);
										
										
										}
										}
										string onLoad = reader.GetAttribute("onLoad");
									if (onLoad != null) 
											{
											// Each onLoad line names one action; they chain onto
											// one delegate in file order and unknown names are
											// silently ignored.
											string[] action =  onLoad.Split('\n');
											for(int i=0;i<action.Length;i++){
											switch (action[i])
													{
													case "useOutpost": _scene.onLoad+=()=>((WorldScene)this).useOutpost(); break;
													case "markVisited": _scene.onLoad+=()=>((WorldScene)this).markVisited(); break;
													case "gastronome": _scene.onLoad+=()=>GameManager.Instance.addPerk("gastronome"); break;
													case "clearDungeon": _scene.onLoad+=()=>((WorldScene)this).clearDungeon(); break;
													case "cityCleared": _scene.onLoad+=()=>GameManager.Instance.setGame("cityCleared",1); break;
													case "setWater":_scene.onLoad+=()=>{setWater(getMaxWater());((WorldScene)this).notify("water replenished");}; break;
													case "drawRoad":_scene.onLoad+=()=>{b_drawRoad=true;}; break;
														case "sulphurmine":_scene.onLoad+=()=>{sulphurmine=true;}; break;
													case "coalmine":_scene.onLoad+=()=>{coalmine=true;}; break;
													case "ironmine":_scene.onLoad+=()=>{ironmine=true;}; break;
														case "dragon":_scene.onLoad+=()=>{dragon=true;GameManager.Instance.ToMobileNative("flurry","dragoncave");}; break;
													case "collectStores":_scene.onLoad+=()=>Splash.collectStores(); break;
													default : break;
												}	
														}
														
											}
									_scene.buttons = new Dictionary<string, Buttons>();
									string buttons = reader.GetAttribute("buttons");
									// buttons is required: a scene without it fails on Split and
									// shows the popup.
									string[] _buttons = buttons.Split('\n');
									for (int i=0;i< _buttons.Length;i++){
									
									// A button line is '/'-separated, for example
									// "action=leave/cost:torch=1/nextScene:end=0.5&fight=0.5";
									// cost and nextScene split on ':' then '&' into name=value
									// pairs.
									string[] param = _buttons[i].Split('/');
									string act = string.Empty;
									Buttons _button = new Buttons();
									for(int j=0;j<param.Length;j++){
									
									// Checked first, so a part containing "action" anywhere is
									// taken as the action even if it also holds cost or nextScene.
									if(param[j].Contains("action"))
											{
											act =param[j].Split('=')[1];
											}
									else if (param[j].Contains("cost"))
									{	
											_button.cost=new Dictionary<string,float>();
											string[] costitems = param[j].Split(':')[1].Split('&');
											for(int k=0;k<costitems.Length;k++){
											string[] item = costitems[k].Split('=');
											_button.cost.Add(item[0], float.Parse(item[1], CultureInfo.InvariantCulture));
											}
											}
									else if (param[j].Contains("nextScene"))
											{
											
										_button.nextScene=new Dictionary<string,float>();
											string[] weights = param[j].Split(':')[1].Split('&');
											for(int k=0;k<weights.Length;k++){
											string weightedButton= weights[k].Split('=')[0];
											float weight = float.Parse(weights[k].Split('=')[1], CultureInfo.InvariantCulture);
											_button.nextScene.Add(weightedButton, weight);
											
											}
											
											
											}
										
									}
									
									// A line without an action part is stored under the empty
									// string, and a second such line in one scene makes Add throw.
									_scene.buttons.Add(act,_button);
									}
									// A scene name repeated within one building throws here and
									// shows the popup.
									_eventparam.scenes.Add(scene,_scene);
								
									} catch(Exception){
									GameObject _popup = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/YesNoPopUp"));
									Vector3 _localPosition = _popup.transform.localPosition; 
									_popup.transform.parent = Camera.main.transform;
									_popup.transform.localScale = Vector3.one;
									_popup.transform.localPosition= _localPosition;
									(_popup.transform.Find("Child/Label")).GetComponent<UILabel>().text="Error : "+"building_"+GameManager.Instance.currentstage.ToString()+".xml\n"+"  building:"+_building+" ,scene : "+scene;
									throw;
								}

								}
						}
				
							
				
				if(_eventparam != null && _building !=null  )
				{
				Setpieces.Add(_building, _eventparam);
				}
		}
				
				
				
				
				
}
	/// <summary>
	/// With loadmap true a fresh map is taken from the first tile layer's names and an all-hidden
	/// mask, and both are saved; otherwise both come from the saved JSON, defaulting to empty
	/// lists.
	/// </summary>
	public void readMap(int currentstage,bool loadmap) {
			
			tileMap = new TileMap(currentstage,loadmap);
			// Static sizes used by every x + y*MAP_WIDTH index in this class.
			MAP_WIDTH = tileMap.mapSize.x;
			MAP_HEIGHT = tileMap.mapSize.y;
			if (loadmap){
				GameManager.Instance.map=new List<object>();
				
				GameManager.Instance.mask=new List<object>();
				
				for(int i=0;i<MAP_WIDTH*MAP_HEIGHT;i++){GameManager.Instance.map.Add(tileMap.layers[0].names[i]);}
				for(int i=0;i<MAP_WIDTH*MAP_HEIGHT;i++){GameManager.Instance.mask.Add(false);}
				EncryptedPlayerPrefs.SetString("map"+currentstage.ToString(),Json.Serialize(GameManager.Instance.map));
				EncryptedPlayerPrefs.SetString("mask"+currentstage.ToString(),Json.Serialize(GameManager.Instance.mask));
			} else {
				
			GameManager.Instance.map=Json.Deserialize(EncryptedPlayerPrefs.GetString("map"+currentstage.ToString(),"[]")) as List<object>;
			GameManager.Instance.mask=Json.Deserialize(EncryptedPlayerPrefs.GetString("mask"+currentstage.ToString(),"[]")) as List<object>;
			
			}
			
	}
	
	
	/// <summary>
	/// Compares only the first character of each tile, so suffixes on tile names don't matter; only
	/// changes among forest, field and barrens produce a message, and same-terrain moves are
	/// silent.
	/// </summary>
	public void narrateMove(string oldTile, string newTile) 
	{
		string s = null;
		oldTile = oldTile.Substring(0, 1); newTile = newTile.Substring(0, 1);
		switch(oldTile) 
		{
		case ";": // forest
			switch(newTile) 
			{
			case ",": 	//	new field
				s = "the trees yield to dry grass. the yellowed brush rustles in the wind.";
				break;
			case ".": 	//	new barrens
				s = "the trees are gone. parched earth and blowing dust are poor replacements.";
				break;
			}
			break;
		case ",": // field
			switch(newTile) 
			{
			case ";": 	//	new forest
				s = "trees loom on the horizon. grasses gradually yield to a forest floor of dry branches and fallen leaves.";
				break;
			case ".": 	//	new barrens
				s = "the grasses thin. soon, only dust remains.";
				break;
			}
			break;
		case ".": // barrens
			switch(newTile) 
			{
			case ",": 	//	new field
				s = "the barrens break at a sea of dying grass, swaying in the arid breeze.";
				break;
			case ";": 	//	new forest
				s = "a wall of gnarled trees rises from the dust. their branches twist into a skeletal canopy overhead.";
				break;
			}
			break;
		}
		if (s != null) 
		{
			((WorldScene)this).notify(s);
		}
		
	}

		/// <summary>
		/// Lights a diamond of Manhattan radius r around (x,y): r=2 gives 13 tiles, and with the
		/// scout perk r=4 gives 41. lightmask is the current view; the persistent mask only ever
		/// gains tiles.
		/// </summary>
		public void lightMap(int x, int y) {
			for (int i = 0; i < lightmask.Count; i++) {
				lightmask[i] = false;	//reset all positions
			}
				
			int r = LIGHT_RADIUS;
			r *= GameManager.Instance.perks.ContainsKey("scout")?2:1; //the scout perk doubles the light radius
				
			// The centre is indexed without a bounds check, so (x,y) must lie on the map.
			lightmask[x + y*MAP_WIDTH] = true;
				
			for (int i = -r; i <= r; i++) {
				for (int j = -r + Mathf.Abs(i); j <= r - Mathf.Abs(i); j++) {
					// Off-map offsets are skipped, so the lit area is clipped at edges and
					// corners.
					if (y+j >= 0 && y+j < MAP_HEIGHT && x + i < MAP_WIDTH && x+i >= 0) {  //stay within the boundaries of the map
						lightmask[x + i + (y+j) * MAP_WIDTH] = true;
						GameManager.Instance.mask[x + i + (y+j) * MAP_WIDTH] = true;	//remember the revealed tile
					}
				}
			}
		}
		
		/// <summary>
		/// Turns the current tile into "P" and redraws it; setting b_drawRoad requests a road link
		/// from here.
		/// </summary>
		public void clearDungeon() {
			GameManager.Instance.map[curPos.x+curPos.y*MAP_WIDTH]="P";
			((WorldScene)this).updateSingleTile(curPos.x,curPos.y,true);
			b_drawRoad=true;
			
		}
		
		/// <summary>
		/// Clears the request flag, then lays '#' from the nearest road, 'P' or 'A' tile toward
		/// curPos in one horizontal and one vertical run. Only tiles that isTerrain accepts are
		/// changed, so landmarks on the way are kept.
		/// </summary>
		public void drawRoad() {
			
			b_drawRoad=false;
			IVector2 dest = findClosestRoad(curPos);
			// A target under one unit away is the current tile itself, which can only happen
			// through the VILLAGE_POS fallback; nothing is drawn then.
			if (Vector2.Distance(dest.toVector2(), curPos.toVector2())<1.0f) {
				
				return;
			
			} else {
				
				// dirx and diry are the signs of dx and dy (-1, 0 or 1). Example: curPos (5,2),
				// dest (1,1) gives dx=4, dy=1, both signs 1; |dx|>|dy| so _x=1, _y=2.
				int dx = curPos.x-dest.x;
				int dy = curPos.y-dest.y;
				int dirx=0;
				if (Mathf.Abs(dx)>0){dirx=Mathf.Abs(dx)/dx;}
				int diry=0;
				if (Mathf.Abs(dy)>0){diry=Mathf.Abs(dy)/dy;}
				int _x;
                int _y;
				if (Mathf.Abs(dx) > Mathf.Abs(dy)) { // if it's further in the x direction than the y
					_x = dest.x;
					_y = dest.y+dy;
				} else {
					_x = dest.x + dx;
					_y = dest.y;
				}
				
				// Horizontal run from dest.x for |dx| steps on row _y; in the example this paints
				// (1,2) to (4,2).
				for (int _i = 0; _i < Mathf.Abs(dx); _i++) {
					if (isTerrain((string)GameManager.Instance.map[dest.x+dirx*_i + (_y)*MAP_WIDTH])) {
						string _s =  (string)GameManager.Instance.map[dest.x+dirx*_i + (_y)*MAP_WIDTH];
						GameManager.Instance.map[dest.x+dirx*_i + (_y)*MAP_WIDTH]="#";
						GameObject _go = tileList[dest.x+dirx*_i + (_y)*MAP_WIDTH];
						// Road tiles are activated, redrawn with the old terrain passed along,
						// marked seen and lit in the field-of-view map.
						_go.SetActive(true);
						Tile _t = _go.GetComponent<Tile>();
						_t.setImage("#",dest.x+dirx*_i,_y,true,_s);
						GameManager.Instance.mask[dest.x+dirx*_i + (_y)*MAP_WIDTH]=true; 
						((WorldScene)this).fovShadow.LightFov(dest.x+dirx*_i,_y);
					}
				}
				// Vertical run from dest.y for |dy| steps in column _x; in the example it visits
				// only (1,1), the road itself, which isTerrain skips.
				for (int _i = 0; _i < Mathf.Abs(dy); _i++) {
					if (isTerrain((string)GameManager.Instance.map[_x + (dest.y+diry*_i)*MAP_WIDTH])) {
						string _s =  (string)GameManager.Instance.map[_x + (dest.y+diry*_i)*MAP_WIDTH];
						GameManager.Instance.map[_x + (dest.y+diry*_i)*MAP_WIDTH]="#";
						GameObject _go = tileList[_x + (dest.y+diry*_i)*MAP_WIDTH];
						_go.SetActive(true);
						Tile _t = _go.GetComponent<Tile>();
						_t.setImage("#",_x,dest.y+diry*_i,true,_s);
						GameManager.Instance.mask[_x + (dest.y+diry*_i)*MAP_WIDTH]=true; 
						((WorldScene)this).fovShadow.LightFov(_x,dest.y+diry*_i);
					}
				}
				((WorldScene)this).fovShadow.FoVmap.Apply(false);
				
			}
		}

		/// <summary>
		/// A tile is open terrain if its name contains any of the four ground symbols anywhere.
		/// </summary>
		public static bool isTerrain(string tile) {
			return tile.Contains(";")||tile.Contains(",")||tile.Contains(".")||tile.Contains("?");
		}

		/// <summary>
		/// Searches every tile containing '#' or 'P', or equal to "A", by straight-line distance. d
		/// &gt; 0 excludes the start tile, strict &lt; keeps the lowest index on ties, and
		/// VILLAGE_POS is returned if none is found.
		/// </summary>
		public static IVector2 findClosestRoad(IVector2 startPos) {
			int index = -1;
			float dist = float.PositiveInfinity;
			for (int i = 0; i < GameManager.Instance.map.Count; i++) {
				string s = (string)GameManager.Instance.map[i];
				if (s.Contains("#")||s.Contains("P")||(s=="A")) {
					// Converts the flat index back to (x,y): index 23 on a 10-wide map is (3,2).
					float d = Vector2.Distance(startPos.toVector2(), new Vector2(i % MAP_WIDTH, i / MAP_WIDTH));
					if (d > 0 && d < dist) { // if it's closer than our previous best
						dist = d;
						index = i;
					}
				}
			}
			if (index >= 0) {
				return new IVector2(index % MAP_WIDTH, index / MAP_WIDTH);
			}
			return VILLAGE_POS;
		}

		/// <summary>
		/// Only the best armour counts, by check order: steel 45, iron 25, leather 15, none 10.
		/// </summary>
		public int getMaxHealth() {
			if (GameManager.Instance.getStore("s armour")>0){
			return BASE_HEALTH+35;
			}
			if (GameManager.Instance.getStore("i armour")>0){
			return BASE_HEALTH+15;
			}
			if (GameManager.Instance.getStore("l armour")>0){
			return BASE_HEALTH+5;
			}
			return BASE_HEALTH;
		}

		public float getHitChance() {
			if (GameManager.Instance.perks.ContainsKey("precise")) {
				return BASE_HIT_CHANCE + 0.1f;
			} else {
				return BASE_HIT_CHANCE;
			}
		}

		/// <summary>
		/// Static so it can be used without an instance; only the largest container counts: tank
		/// 60, cask 30, waterskin 20, none 10.
		/// </summary>
		public static int getMaxWater() {
			
			if (GameManager.Instance.getStore("water tank")>0){
			return BASE_WATER+50;
			}
			if (GameManager.Instance.getStore("cask")>0){
			return BASE_WATER+20;
			}
			if (GameManager.Instance.getStore("waterskin")>0){
			return BASE_WATER+10;
			}
			
		return BASE_WATER;
		}

		public int meatHeal() {
			// The gastronome perk doubles healing from 8 to 16.
			return MEAT_HEAL * (GameManager.Instance.perks.ContainsKey("gastronome") ? 2 : 1);
		}

		public int medsHeal() {
			return MEDS_HEAL;
		}

		/// <summary>
		/// True for items that are not kept in the outfit after a trip; weapons and anything
		/// craftable in Room are always kept.
		/// </summary>
		private bool leaveItAtHome(string thing) {
			return (thing != "cured meat" && 
					thing != "bullets" && 
					thing != "energy cell" && 
					thing != "charm" && 
					thing != "medicine" && 
					!Weapons.ContainsKey(thing) && 
					!(new Room().Craftables.ContainsKey(thing)));
		}

		/// <summary>
		/// Turns discovered mines into village buildings if not yet built, starts the ship when the
		/// dragon was found and no spaceShip entry exists, moves carried goods into stores, saves
		/// outfit, map and mask, then loads the Game scene unless gohome is false.
		/// </summary>
		public void goHome(bool gohome = true) {
				GameManager.Instance.Effect_soundStop();
				if (sulphurmine && GameManager.Instance.getBuilding("sulphur mine")==0) {
	
					GameManager.Instance.addBuilding("sulphur mine",1);
				
				}
				if (ironmine && GameManager.Instance.getBuilding("iron mine")==0) {
					GameManager.Instance.addBuilding("iron mine",1);
				
				}
				if (coalmine && GameManager.Instance.getBuilding("coal mine")==0) {
					GameManager.Instance.addBuilding("coal mine",1);
				
				
				} 

				if (dragon && !GameManager.Instance.game.ContainsKey("spaceShip")) {
					
						ShipTap.init();
					
				}
				// Loops over a copy of the keys so outfit values can be set inside the loop. Every
				// item's quantity is added to stores; only items that aren't kept are then zeroed
				// in the outfit.
				foreach(string key in GameManager.Instance.outfit.Keys.ToList()) {
				GameManager.Instance.addStore(key,GameManager.Instance.outfit[key]);
					if(key=="dragon herb"){
						GameManager.Instance.ToMobileNative("flurry","dragon herb");
					}
					if (leaveItAtHome(key)) 
						{
							GameManager.Instance.outfit[key] = 0;
						}
					
				}
				EncryptedPlayerPrefs.SetString("outfit",Json.Serialize(GameManager.Instance.outfit));
				EncryptedPlayerPrefs.SetString("map"+GameManager.Instance.currentstage.ToString(),Json.Serialize(GameManager.Instance.map));
				EncryptedPlayerPrefs.SetString("mask"+GameManager.Instance.currentstage.ToString(),Json.Serialize(GameManager.Instance.mask));
			
				GameManager.Instance.activeModule=ActiveModule.Path;
				
				Resources.UnloadUnusedAssets();
				System.GC.Collect();
				if (gohome)
				Application.LoadLevel("Game");
		}

		/// <summary>
		/// Clamps to the current maximum, so setWater(getMaxWater()) refills fully, then refreshes
		/// the supplies display.
		/// </summary>
		public void setWater(int w) {
			water = w;
			if (water > getMaxWater()) {
				water = getMaxWater();
			}
			((WorldScene)this).updateSupplies();
		}
		
		/// <summary>
		/// The event at index 0 is the one being shown; null when none is queued.
		/// </summary>
		public EventParam activeEvent() {
			// return first event in list
			if (eventStack != null && eventStack.Count > 0) {
				return eventStack[0];
			} else {
				return null;
			}
		}
		
		/// <summary>
		/// Manhattan distance from the village: curPos (3,7) and village (5,5) give 4. Encounter
		/// availability and danger both use it.
		/// </summary>
		public static float getDistance() {
			return Mathf.Abs(curPos.x - VILLAGE_POS.x) + Mathf.Abs(curPos.y - VILLAGE_POS.y);
			
		}

		/// <summary>
		/// Reduces a tile name to its first character, the form getTerrainSymbol returns.
		/// </summary>
		public static string getTerrain() {
			string terrain=(string)GameManager.Instance.map[curPos.x+curPos.y*MAP_WIDTH];
			if (terrain.Length>1){terrain=terrain.Substring(0,1);}
			return terrain;
		}
		
		
		
		
		/// <summary>
		/// Returns true only when the danger flag changes, so callers react to crossings and not to
		/// every step.
		/// </summary>
		public bool checkDanger() {
			if (!danger) {
			
				// Danger starts beyond 8 without iron armour or beyond 18 without steel; with both
				// it never starts.
				if (GameManager.Instance.getStore("i armour")==0 && getDistance()>=8){
					danger=true;
					return true;
				}
			
				if (GameManager.Instance.getStore("s armour")==0 && getDistance()>=18){
					danger=true;
					return true;
				}
			
			} else {
			
				// Danger ends inside 8, or inside 18 with iron armour. Example: iron but no steel,
				// distance 18 sets danger; stepping to 17 clears it.
				if (getDistance()<8){
					danger=false;
					return true;
				}
			
				if (getDistance()<18 && GameManager.Instance.getStore("i armour")>0 ){
					danger=false;
					return true;
				}
			
			}
			return false;
		}
		
		/// <summary>
		/// Reveals a random diamond of radius 5 in the saved mask, 61 tiles when away from edges;
		/// lightmask is not touched.
		/// </summary>
		public static void applyMap() {
			int rx = UnityEngine.Random.Range(0, MAP_WIDTH);
			int ry = UnityEngine.Random.Range(0, MAP_HEIGHT);
				
			GameManager.Instance.mask[rx + ry*MAP_WIDTH] = true;
			
			int r = 5;
			for (int i = -r; i <= r; i++) {
				for (int j = -r + Mathf.Abs(i); j <= r - Mathf.Abs(i); j++) {
					if (ry+j >= 0 && ry+j < MAP_HEIGHT && rx + i < MAP_WIDTH && rx+i >= 0) {
						GameManager.Instance.mask[rx + i + (ry+j) * MAP_WIDTH] = true;
					}
				}
			}
		}
		
	}
