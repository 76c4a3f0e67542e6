/*
 * Runs the expedition map scene. Start rebuilds a grid of tile objects from
 * GameManager.Instance.map and shows them according to the saved mask and the lightmask. Each step
 * goes through doSpace, which either returns home on the village tile, opens a landmark event, or
 * spends food and water and may roll a random encounter. loadScene sends an event's scene either
 * to the story popup (startStory) or to the real-time combat popup (startCombat). In combat, a
 * repeating enemy timer fights against cooldown buttons that call useWeapon, eatMeat and useMeds
 * by message name. Death saves state and reloads the Game scene, while a boss clear scores the
 * revealed share of the map.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;

public class WorldScene : World
{
	/// <summary>
	/// Supplies the landmark, enemy and post-fight sprites shown in the event popup.
	/// </summary>
	public WorldImage worldImage;
	
	/// <summary>
	/// Parent of every tile object; its first child named "tile" is the template that makeTiles
	/// reuses or clones.
	/// </summary>
	public Transform TileGrid;
	
	/// <summary>
	/// Shared toast label; notify kills its running fade so a new message restarts the animation
	/// cleanly.
	/// </summary>
	public UILabel toast;
	public UILabel healthCounter;

	/// <summary>
	/// Receives a LightFov or DarkFov call for every visible tile, and updateTile then pushes
	/// FoVmap once with Apply(false).
	/// </summary>
	public FovShadow fovShadow;

	public UILabel backpackTitle;
	public UILabel free;
	
	/// <summary>
	/// Child rows are looked up by name (an outfit key or "water"), so updateSupplies can update
	/// rows in place instead of rebuilding them.
	/// </summary>
	public UITable suppliesTable;

	/// <summary>
	/// Camera transform whose position is centred on curPos in Start, and whose rectangle
	/// tileInScreen uses to cull tiles.
	/// </summary>
	public Transform cameraT;

	public GameObject worldEventPopUp;
	
	public GameObject combatPopUp;
	public GameObject BossClearPopup;
	public GameObject FadeOut;
	
	/// <summary>
	/// Bullet sprites swapped in by animateRanged for these three weapon names; any other shot
	/// keeps the prefab's own sprite.
	/// </summary>
	public Sprite laser;
	public Sprite grenade;
	public Sprite bolas;

	private AudioClip missSound;
	
	/// <summary>
	/// Battle nodes found in startCombat; animateMelee and animateRanged pick the target by
	/// comparing the node name with "wanderer".
	/// </summary>
	Transform wandererT;
	Transform enemyT;

	/// <summary>
	/// Map code of the tile where the last step landed, set in doSpace and read by startStory for
	/// the building image.
	/// </summary>
	string curTile;
	/// <summary>
	/// Counts steps this trip; die and clearStage add it to the "explore" total.
	/// </summary>
	int exploreWalk = 0;

	/// <summary>
	/// While true, useSupplies plays the breath sound on every step; it is cleared only once both
	/// food and water are fine again.
	/// </summary>
	bool breathsound = false;

	/// <summary>
	/// Makes the first boss-clear button press of a session show the rating popup instead of
	/// leaving.
	/// </summary>
	bool aleadshowrating = false;

	public PlayerController playerController;

	/// <summary>
	/// Registers the single-letter map codes that count as landmarks with their event scene and
	/// label. The village code "A" is not listed because makeTiles and doSpace handle it
	/// separately. A tile whose code gains the "!" suffix from markVisited no longer matches any
	/// key here, so the game treats it as ordinary ground.
	/// </summary>
	void Awake()
	{
		missSound = Resources.Load("Sounds/miss", typeof(AudioClip)) as AudioClip;

		LANDMARKS.Add("P", new tileParam{scene="outpost", label="An Outpost"});
		LANDMARKS.Add("I", new tileParam{scene="ironmine", label="The Iron Mine"});
		LANDMARKS.Add("C", new tileParam{scene="coalmine", label="The Coal Mine"});
		LANDMARKS.Add("S", new tileParam{scene="sulphurmine", label="The Sulphur Mine"});
		LANDMARKS.Add("H", new tileParam{scene="house", label="An Old House"});
		LANDMARKS.Add("V", new tileParam{scene="cave", label="A Damp Cave"});
		LANDMARKS.Add("O", new tileParam{scene="town", label="An Abandoned Town"});
		LANDMARKS.Add("Y", new tileParam{scene="city", label="A Ruined City"});
		LANDMARKS.Add("W", new tileParam{scene="dragon", label="A Dragon Cave"});
		LANDMARKS.Add("B", new tileParam{scene="borehole", label="A Borehole"});
		LANDMARKS.Add("F", new tileParam{scene="battlefield", label="A Battlefield"});
		LANDMARKS.Add("M", new tileParam{scene="swamp", label="A Murky Swamp"});
		LANDMARKS.Add("U", new tileParam{scene="cache", label="A Destroyed Village"});
		LANDMARKS.Add("E", new tileParam{scene="boss", label="A Boss Castle"});
	}

	void Start () {
		// Check stage data
		getStageData();
		
		// Debug mode shortens the fight delay and replaces the pack with two of every weapon
		// except fists, plus ammunition and some stores.
		if(GameManager.Instance.debugMode) {
			FIGHT_DELAY = 1;

			GameManager.Instance.outfit.Clear();
			foreach(string k in Weapons.Keys) {
				if(k!="fists") {
					GameManager.Instance.addOutfit(k, 2);
				}
			}
			GameManager.Instance.addStore("convoy", 1);
			GameManager.Instance.addOutfit("torch",1);
			GameManager.Instance.addOutfit("bullets",10);
			GameManager.Instance.addOutfit("grenade",10);
			GameManager.Instance.addOutfit("energy cell",10);
			GameManager.Instance.addOutfit("iron sword",1);
			GameManager.Instance.addOutfit("cured meat",1);
			GameManager.Instance.addStore("water tank",1);
		}

		// Creates the "world" game flag on the first visit only; later visits leave its value
		// unchanged.
		if(!GameManager.Instance.game.ContainsKey("world"))
		{
			GameManager.Instance.setGame("world",1);
		}

		// A stored map text of 10 characters or fewer, including the "[]" default, leads to
		// readMap with true. Debug mode also forces true. Only a longer saved map outside debug
		// mode is read with false.
		if(EncryptedPlayerPrefs.GetString("map"+GameManager.Instance.currentstage,"[]").Length>10)
		{
			if(!GameManager.Instance.debugMode)
			{
				readMap(GameManager.Instance.currentstage, false);
			}
			else
			{
				readMap(GameManager.Instance.currentstage, true);
			}
		}
		else
		{
			readMap(GameManager.Instance.currentstage, true);
		}

		// Initialised before any tile asks fovShadow to light or darken a cell.
		fovShadow.Init();
		
		// Appends one false per map cell so lightmask[x + y * MAP_WIDTH] is a valid index by the
		// time lightMap and updateSingleTile read it.
		for(int i = 0; i < MAP_WIDTH * MAP_HEIGHT; i++)
		{
			lightmask.Add(false);
		}

		// Setup map
		makeTiles();
		// Must follow makeTiles, because curPos is only set there when the village tile "A" is
		// found.
		lightMap(curPos.x, curPos.y);

		// Game computing.
		if(GameManager.Instance.getGame("uncovermap") > 0)
		{
			// Each stored "uncovermap" charge is spent on exactly one trip.
			GameManager.Instance.addGame("uncovermap", -1);
			World.applyMap();
		}

		// Uses the same centring formula as the tile positions in makeTiles, so the camera sits on
		// the centre of the player's tile. For example, with MAP_WIDTH 5 and TILE_SIZE 10 (5 / 2
		// is 2 in integer division), x = 0 gives 0 - 20 + 5 = -15. Rows grow downward, which is
		// why y is negated.
		cameraT.localPosition = new Vector3(curPos.x * TILE_SIZE - MAP_WIDTH / 2 * TILE_SIZE + TILE_SIZE * 0.5f, curPos.y * -TILE_SIZE + MAP_HEIGHT / 2 * TILE_SIZE - TILE_SIZE * 0.5f, 0);

		GameManager.Instance.ToMobileNative("flurry", "world");
		
		// Setup player
		updateTile();		
		
		// Trip state is reset on every scene load, so starvation, thirst and the mine/dragon flags
		// never carry over between trips.
		sulphurmine = ironmine = coalmine = dragon = danger = starvation = thirst = dead = false;
		foodMove = waterMove = 0;
		// Each trip starts with full water and full health.
		setWater(getMaxWater());
		setHp(getMaxHealth());
		updateSupplies();

		// Runs after the map, camera and supplies are in place.
		playerController.LateInit ();
	}
	
	// Setupt tiles according to map.
	void makeTiles()
	{
		// Makes one tile per map cell in row-major order, so tileList, usedOutposts and the map
		// all share the index x + y * MAP_WIDTH.
		for(int y = 0; y < MAP_HEIGHT; y++)
		{
			for(int x = 0; x < MAP_WIDTH; x++)
			{
				usedOutposts.Add(false);
				GameObject tile;
				// The first tile reuses the template already under TileGrid, and every later tile
				// is cloned from it. This only holds while tileList starts empty.
				if(tileList.Count == 0)
				{
					tile = Utils.getChildGameObject(TileGrid, "tile");
				}
				else
				{
					tile = Instantiate(tileList[0]) as GameObject;
				}
				tile.name = "tile_" + x + "_" + y;
				tile.transform.parent = TileGrid;
				tile.transform.localScale = Vector3.one;
				// Centres the grid on TileGrid's origin, with x growing to the right and y growing
				// downward. Example with MAP_WIDTH 5 and TILE_SIZE 10: x = 4 gives 40 - 20 + 5 =
				// 25.
				tile.transform.localPosition = new Vector3(x * TILE_SIZE - MAP_WIDTH / 2 * TILE_SIZE + TILE_SIZE * 0.5f, y * -TILE_SIZE + MAP_HEIGHT / 2 * TILE_SIZE - TILE_SIZE * 0.5f, 0);
				// Tiles start hidden; updateTile decides later which ones show.
				tile.SetActive(false);
				
				string c = GameManager.Instance.map[x + y * MAP_WIDTH] as string;
				
				Tile tileScript = tile.GetComponent<Tile>();
				switch(c)
				{
					case "A":
						// The village cell fixes both the starting position and VILLAGE_POS.
						curPos = VILLAGE_POS = new IVector2(x, y);
						tileScript.bubble.transform.gameObject.SetActive(true);
						tileScript.bubble.text = GameManager.Instance.getString("The Village");
						break;
					default:
						// Codes outside LANDMARKS, including visited ones ending in "!", get no
						// label bubble.
						if(LANDMARKS.ContainsKey(c))
						{
							tileScript.bubble.transform.gameObject.SetActive(true);
							if(c.Length > 1)
							{
								c = c.Substring(0,1);
							}
							tileScript.bubble.text = GameManager.Instance.getString(LANDMARKS[c].label);
						}
						else
						{
							tileScript.bubble.transform.gameObject.SetActive(false);
						}
						break;
				}
				// The tile's picture comes from its raw map code, so visited codes can be drawn
				// differently from fresh ones.
				tileScript.setImage(c, x, y);
				tileList.Add(tile);
			}
		}
	}
	
	// Draws a big chunk of the world map in the background behind the player icons.
	public void updateTile() 
	{
		// Refreshes every cell without reloading its code, then uploads the shadow map once
		// instead of once per tile.
		for(int x = 0; x < MAP_WIDTH; x++)
		{
			for(int y = 0; y < MAP_HEIGHT; y++)
			{
				updateSingleTile(x, y, false);
			}
		}
		fovShadow.FoVmap.Apply(false);
	}
	
	/// <summary>
	/// reloadTile re-reads the map code after it has changed (a visit or a used outpost) and
	/// refreshes the image and bubble. Visibility is always recomputed.
	/// </summary>
	public void updateSingleTile(int x, int y, bool reloadTile)
	{
		GameObject tile = tileList[x + y * MAP_WIDTH];
		if(tile!=null)
		{
			if(reloadTile)
			{
				string c = GameManager.Instance.map[x + y * MAP_WIDTH] as string;

				// Codes containing "A" (the village) are left as they are.
				if(!c.Contains("A"))
				{
					Tile tileScript = tile.GetComponent<Tile>();
					if(LANDMARKS.ContainsKey(c))
					{
						// A used outpost keeps its current image and only loses its bubble.
						if(c != "P" || !usedOutposts[x + y * MAP_WIDTH])
						{
							tileScript.setImage(c, x, y);
							tileScript.bubble.transform.gameObject.SetActive(true);
							tileScript.bubble.text = GameManager.Instance.getString(LANDMARKS[c].label);
						}
						else
						{
							tileScript.bubble.transform.gameObject.SetActive(false);
						}
					}
					else
					{
						tileScript.bubble.transform.gameObject.SetActive(false);
					}
				}
			}

			// Off-screen tiles are deactivated whatever their reveal state, which keeps the number
			// of active objects small.
			if(tileInScreen(tile))
			{
				// A cell shows if it was ever revealed (the persisted mask) or is lit now
				// (lightmask). Cells that are revealed but not lit are drawn darkened.
				if((bool)GameManager.Instance.mask[x + y * MAP_WIDTH] || lightmask[x + y * MAP_WIDTH])
				{
					tile.SetActive(true);
					if(lightmask[x + y * MAP_WIDTH])
					{
						fovShadow.LightFov(x,y);
					}
					else
					{
						fovShadow.DarkFov(x,y);
					}
				}
				else
				{
					tile.SetActive(false);
				}
			}
			else
			{
				tile.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Tests the tile's world position against a 720 by 1280 rectangle centred on the camera. The
	/// rectangle is widened by three tiles scaled by the grid parent's y scale, then multiplied by
	/// the camera's lossy scale. Example: TILE_SIZE 10, parent scale 1 and camera scale 1 give a
	/// 750 by 1310 area.
	/// </summary>
	public bool tileInScreen(GameObject tile)
	{
		float w = (720.0f + TILE_SIZE * 3 * TileGrid.parent.localScale.y) * cameraT.lossyScale.x;
		float h = (1280.0f + TILE_SIZE * 3 * TileGrid.parent.localScale.y) * cameraT.lossyScale.y;
		Rect area = new Rect( cameraT.position.x - w * 0.5f, cameraT.position.y - h * 0.5f, w, h);
		
		if(area.Contains(tile.transform.position)) return true;
		return false;
	}
	
	/// <summary>
	/// Keeps one row per carried item in suppliesTable. A row is created when the amount is
	/// positive, relabelled when it changes and destroyed at zero; no row is made for an amount
	/// that is already zero.
	/// </summary>
	public void updateSupplies()
	{
		Transform supply = suppliesTable.transform.Find("water");
		GameObject supplyObj;
		if(supply == null)
		{
			if(water > 0)
			{
				supplyObj = Instantiate(Resources.Load("Prefabs/worldsupply")) as GameObject;
				supplyObj.transform.parent = suppliesTable.transform;
				supplyObj.transform.localScale = Vector3.one;
				supplyObj.transform.localPosition = Vector3.zero;
				supplyObj.name = "water";
				supplyObj.GetComponent<UILabel>().text = GameManager.Instance.getString("water") + " " + water;
			}
		}
		else
		{
			supplyObj = supply.gameObject;
			if(water > 0)
			{
				supplyObj.GetComponent<UILabel>().text = GameManager.Instance.getString("water") + " " + water;
			}
			else
			{
				Destroy(supplyObj);
			}
		}
		
		// Carried weight is the sum of each count times PathTap.getWeight; it is shown truncated
		// to an int against PathTap.getCapacity.
		float totalspace = 0;
		foreach(string k in GameManager.Instance.outfit.Keys)
		{
			float v = GameManager.Instance.outfit[k];
			
			totalspace += v * PathTap.getWeight(k);

			supply = suppliesTable.transform.Find(k);
			if(supply == null)
			{
				if(v > 0)
				{
					supplyObj = Instantiate(Resources.Load("Prefabs/worldsupply")) as GameObject;
					supplyObj.transform.parent = suppliesTable.transform;
					supplyObj.transform.localScale = Vector3.one;
					supplyObj.transform.localPosition = Vector3.zero;
					supplyObj.name = k;

					supplyObj.GetComponent<UILabel>().text = GameManager.Instance.getString(k) + " " + v;
				}
			}
			else
			{
				supplyObj = supply.gameObject;
				if(v > 0)
				{
					supplyObj.GetComponent<UILabel>().text = GameManager.Instance.getString(k) + " " + v;
				}
				else
				{
					Destroy(supplyObj);
				}
			}
		}
		
		// The pack title reads "rucksack" once one is in the store, otherwise "pockets".
		string buttonKey = "pockets";
		if(GameManager.Instance.getStore("rucksack")>0)
		{
			buttonKey = "rucksack";
		}
		backpackTitle.text = GameManager.Instance.getString(buttonKey);
		free.text = string.Format(GameManager.Instance.getString("free {0}/{1}"),(int)totalspace,PathTap.getCapacity());
		
		// Layout is deferred by 0.01 s so rows removed with Destroy, which only takes effect at
		// the end of the frame, have gone before Reposition. The panel's x and clip offset are
		// then reset to scroll the list back to its start.
		StartCoroutine(Timer.Start(0.01f, false, delegate
		{
			suppliesTable.Reposition();
			UIPanel panel = suppliesTable.transform.parent.GetComponent<UIPanel>();
			Vector3 pos = panel.transform.localPosition;
			pos.x = 0;
			panel.transform.localPosition = pos;
			panel.clipOffset = Vector2.zero;
		}));
	}
	
	/// <summary>
	/// Only the upper bound is clamped here. Callers keep health at or above zero themselves, as
	/// the combat code does by flooring damage at 0.
	/// </summary>
	void setHp(int hp)
	{
		health = hp;
		if(health > getMaxHealth()) health = getMaxHealth();
		healthCounter.text = string.Format(GameManager.Instance.getString("hp {0}/{1}"),health,getMaxHealth());
	}
	
	/// <summary>
	/// Appending "!" retires the landmark: LANDMARKS lookups stop matching it, so its bubble goes
	/// and later steps on it cost supplies like open ground.
	/// </summary>
	public void markVisited()
	{
		GameManager.Instance.map[curPos.x + curPos.y * MAP_WIDTH] = (GameManager.Instance.map[curPos.x + curPos.y * MAP_WIDTH] as string) + "!";
		updateSingleTile(curPos.x, curPos.y, true);
		GameManager.Instance.addGame("numConqueror",1);
		
		// The achievement fires only on the step where the counter equals exactly 100 and the
		// "conquerorking" flag is still missing.
		if(GameManager.Instance.getGame("numConqueror") == 100 && !GameManager.Instance.game.ContainsKey("conquerorking"))
		{
			GameManager.Instance.ToMobileNative("achieve","7");
			GameManager.Instance.addGame("conquerorking",1);
			GameManager.Instance.showAchievmentPopup("100 buildings are occupied!");
		}
	}
	
	/// <summary>
	/// Refills water and marks the outpost cell as used. doSpace then skips it, and the redraw
	/// hides its bubble.
	/// </summary>
	public void useOutpost()
	{
		notify("water replenished");
		setWater(getMaxWater());
		usedOutposts[curPos.x + curPos.y * MAP_WIDTH] = true;
		updateSingleTile(curPos.x, curPos.y, true);
	}
	
	public void die()
	{
		// The dead flag makes death run once, even when both starvation and a lost fight arrive
		// together.
		if(!dead)
		{
			GameManager.Instance.Effect_soundStop();
			AudioClip pDeath = Resources.Load("Sounds/pc_death", typeof(AudioClip)) as AudioClip;
			GameManager.Instance.Effect_sound(pDeath);

			GameManager.Instance.addGame("numDie",1);
			
			if(GameManager.Instance.getGame("numDie")==50 && !GameManager.Instance.game.ContainsKey("failureking"))
			{
				GameManager.Instance.ToMobileNative("achieve","9");
				GameManager.Instance.addGame("failureking",1);
				GameManager.Instance.showAchievmentPopup("died 50 times on expedition.");
			}

			// Steps from this trip are added to the lifetime explore total before it is reported.
			GameManager.Instance.addGame("explore", exploreWalk);
			GameManager.Instance.ToMobileNative("leader2", GameManager.Instance.getGame("explore").ToString());
			
			// End World
			dead = true;
			notify("the world fades");
			// The whole pack is lost on death; the emptied outfit and the revealed mask are saved
			// at once.
			GameManager.Instance.outfit.Clear();

			EncryptedPlayerPrefs.SetString("outfit",Json.Serialize(GameManager.Instance.outfit));

			EncryptedPlayerPrefs.SetString("mask"+GameManager.Instance.currentstage,Json.Serialize(GameManager.Instance.mask));

			keyLock = true;

			FadeOut.SetActive(true);

			// After 3 s of fade the module switches to Room, assets are unloaded and the Game
			// scene loads.
			StartCoroutine(Timer.Start(3, false, delegate
			{
				GameManager.Instance.makeCooldown=true;
				GameManager.Instance.activeModule = ActiveModule.Room;
				
				Resources.UnloadUnusedAssets();
				GC.Collect();
				Application.LoadLevel("Game");	
			}));
		}
	}
	
	/// <summary>
	/// Returns false only when the player dies. doSpace uses that to skip the encounter roll. Debug
	/// mode never consumes anything.
	/// </summary>
	public bool useSupplies()
	{
		if(GameManager.Instance.debugMode)
		{
			return true;
		}
		
		foodMove++;
		waterMove++;
		
		int moveFood = MOVES_PER_FOOD;
		// With slow metabolism one meat lasts twice as many steps. For example, if MOVES_PER_FOOD
		// were 5, meat would be eaten on every 10th step.
		moveFood *= (GameManager.Instance.perks.ContainsKey("slow metabolism")) ? 2 : 1;

		// Check food
		if(foodMove >= moveFood)
		{
			foodMove = 0;
			
			float food = GameManager.Instance.getOutfit("cured meat");
			food--;
			
			if(food == 0)
			{
				notify("the meat has run out");
				breathsound = true;
			}
			else if(food < 0)
			{
				food = 0;
				
				if(!starvation)
				{
					starvation = breathsound = true;
					notify("starvation sets in");
				}
				else
				{
					// Each starvation death counts; ten of them grant slow metabolism for later
					// trips.
					GameManager.Instance.addCharacter("starved", 1);

					if(GameManager.Instance.getCharacter("starved") >= 10 && !GameManager.Instance.perks.ContainsKey("slow metabolism"))
					{
						GameManager.Instance.addPerk("slow metabolism");
					}
					
					die();
					return false;
				}
			}
			else
			{
				starvation = false;
				if(!thirst) breathsound = false;
				// Eating on the move heals by meatHeal, capped by setHp.
				setHp(health + meatHeal());
			}
			
			// Writes the new count as a difference from the current one. Once meat is already 0
			// the difference is 0, so the count never goes negative.
			GameManager.Instance.addOutfit("cured meat", food - GameManager.Instance.getOutfit("cured meat"));
		}	
		
		int moveWater = MOVES_PER_WATER;
		// The desert rat perk doubles the steps per water, in the same way as food.
		moveWater *= (GameManager.Instance.perks.ContainsKey("desert rat")) ? 2 : 1;
		
		// Check water
		if(waterMove >= moveWater) 
		{
			waterMove = 0;
			
			int h2o = water;
			h2o--;
			
			if(h2o == 0)
			{
				notify("there is no more water");
				breathsound = true;
			}
			else if(h2o < 0)
			{
				h2o = 0;
				
				if(!thirst)
				{
					thirst = breathsound = true;
					notify("the thirst becomes unbearable");
				}
				else
				{
					GameManager.Instance.addCharacter("dehydrated", 1);

					if(GameManager.Instance.getCharacter("dehydrated") >= 10 && !GameManager.Instance.perks.ContainsKey("desert rat"))
					{
						GameManager.Instance.addPerk("desert rat");
					}

					die();
					return false;
				}
			}
			else
			{
				thirst = false;
				if(!starvation) breathsound = false;
			}

			setWater(h2o);
		}
		
		// Played every step while breathsound is set, even on steps where nothing was consumed.
		if(breathsound)
		{
			AudioClip breathNoise = Resources.Load("Sounds/breath", typeof(AudioClip)) as AudioClip;
			GameManager.Instance.Effect_sound(breathNoise);
		}
		
		return true;
	}
	
	/// <summary>
	/// New events go to the front of eventStack, and endEvent removes index 0, so the newest event
	/// is always the one closed. A null event is ignored, leaving the step without an event.
	/// </summary>
	public void startEvent(EventParam e)
	{
		if(e != null)
		{
			eventStack.Insert(0, e);
			loadScene("start");
		}
	}
	
	public void endEvent()
	{
		eventStack.RemoveAt(0);
		// Stops every coroutine this component started, including the enemy attack timer and any
		// pending stun or sound delays.
		StopAllCoroutines();
	}
	
	public void doSpace()
	{
		// Every step counts, including steps onto the village or a landmark.
		exploreWalk++;

		curTile = GameManager.Instance.map[curPos.x + curPos.y * MAP_WIDTH] as string;
		
		if(curTile == "A")
		{
			goHome(true);
		}
		else if(LANDMARKS.ContainsKey(curTile))
		{
			// A used outpost triggers nothing and costs no supplies.
			if(curTile != "P" || !usedOutposts[curPos.x + curPos.y * MAP_WIDTH])
				startEvent(Setpieces[LANDMARKS[curTile].scene]);
		}
		else if(useSupplies())
		{
			checkFight();
		}

	}
	
	void checkFight()
	{
		// fightMove keeps climbing until a fight actually starts. After FIGHT_DELAY safe steps,
		// every further step rolls against the chance.
		fightMove++;

		if(fightMove > FIGHT_DELAY)
		{
			float fightChance = FIGHT_CHANCE;
			// The stealthy perk halves the chance, for example 0.2 becomes 0.1.
			fightChance *= (GameManager.Instance.perks.ContainsKey("stealthy")) ? 0.5f : 1f;
			
			if(UnityEngine.Random.value < fightChance)
			{
				fightMove = 0;
				triggerFight();
			}
		}
	}
	
	/// <summary>
	/// Picks uniformly among encounters whose isAvailable is true. If none is available, the step
	/// simply passes.
	/// </summary>
	public void triggerFight()
	{
		List<EventParam> Enc = new List<EventParam>();
		
		for(int i = 0; i < Encounters.Count; i++)
		{
			EventParam E = Encounters[i];
			if(E.isAvailable())
			{
				Enc.Add(E);
			}
		}
		
		if(Enc.Count > 0)
		{
			int EncIndex = UnityEngine.Random.Range(0, Enc.Count);
			startEvent(Enc[EncIndex]);

			AudioClip fightStart = Resources.Load("Sounds/battle_start", typeof(AudioClip)) as AudioClip;
			GameManager.Instance.Effect_sound(fightStart);
		}
	}
	
	public void notify(string msg)
	{
		// Stops the previous fade so it can neither hide the new text nor run its OnComplete
		// early.
		HOTween.Kill(toast);
		
		toast.gameObject.SetActive(true);
		toast.text = GameManager.Instance.getString(msg);
		toast.GetComponent<TypewriterEffect>().ResetToBeginning();
		toast.alpha = 1;
		
		// The label stays fully visible for 1 s, fades over 2.5 s, then is deactivated.
		TweenParms parms = new TweenParms()
			.Prop("alpha", 0)
				.Ease(EaseType.EaseInCirc)
				.Delay(1)
				.OnComplete(delegate
				{
					toast.gameObject.SetActive(false);
				});
		HOTween.To(toast, 2.5f, parms);
	}
	
	/// <summary>
	/// activeScene must be set before the lookup, because combat callbacks later read
	/// activeEvent().scenes[activeScene].
	/// </summary>
	void loadScene(string name)
	{
		activeScene = name;
		
		scenesParam s = activeEvent().scenes[name];
		
		// onLoad runs before anything is shown, so it can change game state the scene relies on.
		if(s.onLoad != null) s.onLoad();
		
		// A scene's reward is granted only when the scene also has a notification. Combat scenes
		// do not toast their notification; startCombat writes it into the battle log instead.
		if(s.notification != null)
		{
			if(!s.combat)
			{
				notify(s.notification);
			}
			if(s.reward != null)
			{
				GameManager.Instance.addStoreM(s.reward);
			}
		}
		
		if(s.combat)
		{
			startCombat(s);
			// Combat scenes replace the toast with an empty one.
			notify(string.Empty);
		}
		else
		{
			startStory(s);
		}
	}
	
	void startStory(scenesParam scene)
	{
		worldEventPopUp.SetActive(true);
		
		// Rebuilds the popup contents from scratch each time: the title, one eventlog line per
		// text entry, the image and the buttons.
		LocalText title = worldEventPopUp.transform.Find("Child/Title/Text").GetComponent<LocalText>();
		title.changeText(activeEvent().title);
		
		UITable description = worldEventPopUp.transform.Find("Child/descriptions").GetComponent<UITable>();
		Utils.DestroyAllChild(description.transform);
		foreach(string s in scene.text)
		{
			GameObject eventlog = Instantiate(Resources.Load("Prefabs/eventlog")) as GameObject;
			LocalText lT = eventlog.GetComponent<LocalText>();
			lT.changeText(s);
			
			eventlog.transform.parent = description.transform;
			eventlog.transform.localScale = Vector3.one;
			eventlog.transform.localPosition = Vector3.zero;
		}
		
		description.Reposition();
		
		UI2DSprite image = worldEventPopUp.transform.Find("Child/image").GetComponent<UI2DSprite>();
		// The image is chosen from the landmark of curTile as set by the last doSpace step.
		image.sprite2D = worldImage.getbuildingImage(LANDMARKS[curTile].scene);
		image.MakePixelPerfect();
		
		UITable btns = worldEventPopUp.transform.Find("Child/buttons").GetComponent<UITable>();
		Utils.DestroyAllChild(btns.transform);
		
		// The entry sound plays only while the current cell still has an unvisited landmark code;
		// an outpost gets its own clip.
		string currentStage = GameManager.Instance.map[curPos.x + curPos.y * MAP_WIDTH] as string;
		if(LANDMARKS.ContainsKey(currentStage))
		{
			string key = "building_in";
			if(currentStage == "P")
			{
				key = "p_in";
			}
			AudioClip outpostIn = Resources.Load("Sounds/" + key, typeof(AudioClip)) as AudioClip;
			GameManager.Instance.Effect_sound(outpostIn);
		}
		
		// Loot buttons are added to the same table before the scene's choice buttons, and the
		// "take" caption shows only when the scene has loot.
		if(scene.loot != null)
		{
			Utils.getChildGameObject(worldEventPopUp.transform.Find("Child"), "take").SetActive(true);
			drawLoot(btns, scene.loot);
		}
		else{
			Utils.getChildGameObject(worldEventPopUp.transform.Find("Child"), "take").SetActive(false);
		}
		
		drawButtons(btns, scene);
		
		btns.Reposition();
	}
	
	void startCombat(scenesParam scene)
	{
		// Clears the win flag from any earlier fight so attacks and hit callbacks run again.
		won = false;

		GameManager.Instance.Effect_soundStop();

		if(scene.buttons != null) 
		{
			// If any choice in the fight leads to "bossclear", a boss warning plays once. The
			// alert sounds at 0.2 s and 0.8 s, and the banner is removed after 1.5 s. The break
			// keeps it from repeating for further buttons.
			foreach (string k in scene.buttons.Keys) 
			{
				Buttons reward = scene.buttons[k];
				if(reward.nextScene.ContainsKey("bossclear"))
				{
					AudioClip bossSound = Resources.Load("Sounds/alert_boss", typeof(AudioClip)) as AudioClip;
				
					StartCoroutine(Timer.Start(0.2f, false, delegate
					{
						GameManager.Instance.Effect_sound(bossSound);		
					}));

					StartCoroutine(Timer.Start(0.8f, false, delegate
					{
						GameManager.Instance.Effect_sound(bossSound);				
					}));
					
					GameObject bosswarning = Instantiate(Resources.Load("Prefabs/bosswarning")) as GameObject;
					// The prefab's local position is saved before parenting and restored after, so
					// its own offset survives under combatPopUp.
					Vector3 pos = bosswarning.transform.localPosition;
					bosswarning.transform.parent = combatPopUp.transform;
					bosswarning.transform.localScale = Vector3.one;
					bosswarning.transform.localPosition = pos;
					
					StartCoroutine(Timer.Start(1.5f, false, delegate
					{
						Destroy(bosswarning);										
					}));
					
					break;
				}
			}
		}
        
		worldEventPopUp.SetActive(true);
		combatPopUp.SetActive(true);
		
		combatPopUp.transform.Find("Child/Title/Text").GetComponent<LocalText>().changeText(activeEvent().title);
		
		UITable description = combatPopUp.transform.Find("Child/descriptions").GetComponent<UITable>();
		Utils.DestroyAllChild(description.transform);
		GameObject eventlog = Instantiate(Resources.Load("Prefabs/eventlog")) as GameObject;
		if(scene.notification!=null)
		{
			LocalText lT = eventlog.GetComponent<LocalText>();
			lT.changeText(scene.notification);
		}
		
		eventlog.transform.parent = description.transform;
		eventlog.transform.localScale = Vector3.one;
		eventlog.transform.localPosition = Vector3.zero;

		description.Reposition();

		Transform battle = combatPopUp.transform.Find("Child/battle");
		wandererT = battle.Find("wanderer");
		enemyT = battle.Find("enemy");
        
		HOTween.Kill(enemyT);
        
		// Both fighters are snapped to their home spots, enemy at x 180 and wanderer at -180,
		// cancelling any leftover tween from an earlier fight.
		Vector3 pos1 = enemyT.localPosition;
		pos1.x = 180;
		pos1.y = 0;
		enemyT.localPosition = pos1;
		
		pos1.x = -180;
		wandererT.localPosition = pos1;
		
		Status wands = wandererT.GetComponent<Status>();
		Status ens = enemyT.GetComponent<Status>();
		
		// The wanderer starts the fight with the current trip health, and the enemy starts with
		// full scene health.
		wands.hp = health;
		wands.maxHp = getMaxHealth();
		updateFighterDiv(wandererT);
		
		ens.hp = scene.health;
		ens.maxHp = scene.health;
		battle.Find("enemy/name").GetComponent<LocalText>().changeText(scene.enemy);
		
		UI2DSprite eimg = enemyT.Find("Image").GetComponent<UI2DSprite>();
		eimg.sprite2D = worldImage.getEnemyImage(scene.enemy);
		eimg.alpha = enemyT.Find("name").GetComponent<UILabel>().alpha = 1;
		
		enemyT.Find("HP").GetComponent<HealthBar>().Init();
		updateFighterDiv(enemyT);
		
		// Every owned weapon adds one to the count. It loses one if its damage text is longer than
		// 3 characters or parses to 0, and one more for each cost item that is short. The length
		// test runs first, so int.Parse never sees text such as "stun". Fists are added only when
		// the total is exactly 0. Example: a single weapon whose ammo cost cannot be met gives 1 -
		// 1 = 0, so fists appear.
		long numWeapons = 0;
		UITable btns = combatPopUp.transform.Find("Child/buttons").GetComponent<UITable>();
		Utils.DestroyAllChild(btns.transform);
		foreach(string k in Weapons.Keys)
		{
			weaponParam w = Weapons[k];
			if(GameManager.Instance.getOutfit(k) > 0)
			{
				// It is unarmed weapons?
				if(w.damage.Length>3 || int.Parse(w.damage)==0)
				{
					numWeapons--;
				}
				else if(w.cost!=null)
				{
					foreach(string c in w.cost.Keys)
					{
						float v = w.cost[c];
						if(GameManager.Instance.getOutfit(c) < v)
						{
							numWeapons--;
						}
					}
				}
				
				numWeapons++;
				
				createAttackButton(btns.transform, k);
			}
		}
		
		if(numWeapons == 0)
		{
			createAttackButton(btns.transform, "fists");
		}
		
		// Always offered, as a cooldown button that starts disabled when there is no meat; meds
		// are offered only when some are carried.
		createEatMeatButton(btns.transform, 1);
		
		if(GameManager.Instance.getOutfit("medicine") > 0)
		{
			createUseMedsButton(btns.transform, 1);
		}

		btns.Reposition();
		
		// enemyAttack restarts this same timer at its end, so the enemy keeps attacking every
		// attackDelay seconds until Stop is called.
		_enemyAttackTimer = new Timer(scene.attackDelay, false, enemyAttack);
        StartCoroutine(_enemyAttackTimer.Start());
	}
	
	void enemyAttack()
	{
		// Once the fight is decided, the method returns without rescheduling, which ends the loop.
		if(won || dead) return;

		// A stunned enemy skips its attack but still reschedules below.
		if(enemyT.GetComponent<Status>().stunned == false)
		{
			scenesParam scene = activeEvent().scenes[activeScene];
			
			// The sound is chosen by the English enemy name; ranged enemies shoot, and unlisted
			// names keep the basic attack sound.
			string enemyName = combatPopUp.transform.Find("Child/battle/enemy/name").GetComponent<LocalText>().english;

			string sound = "en_attack_basic";
			if(israngedEnemy(enemyName))
			{
				sound = "shoot";
			}
			else
			{
				switch(enemyName)
				{
					case "beast":
					case "fire lizard":
						sound = "en_attack_beast"; 
						break;
					case "shivering man":
						sound = "en_attack_beast2";
						break;
					case "deformed":
					case "man-eater":
						sound = "en_attack_beast3";
						break;
					case "chief":
					case "scavenger":
					case "snarling beast":
						sound = "en_attack_beast4";
						break;
					case "goblin":
						sound = "en_attack_goblin";
						break;
					case "feral terror":
					case "green tentacles":
					case "tentacles":
					case "madman":
					case "medusa":
						sound = "en_attack_basic2";
						break;
				}
			}
			
			AudioClip snd = Resources.Load("Sounds/" + sound, typeof(AudioClip)) as AudioClip;
			GameManager.Instance.Effect_sound(snd);

			float hitchance = scene.hit;
			// The evasive perk scales the enemy's hit chance by 0.8, for example 0.5 becomes 0.4.
			hitchance *= (GameManager.Instance.perks.ContainsKey("evasive")) ? 0.8f : 1;
			
			// -1 marks a miss for the animation code; debug mode turns every attack into a
			// 0-damage hit.
			int dmg = -1;
			
			if(UnityEngine.Random.value <= hitchance)
			{
				dmg = scene.damage;
			}
			
			if(GameManager.Instance.debugMode)
			{
				dmg = 0;
			}
			
			// The scene's ranged flag picks the animation. The enemy passes no weapon name, so its
			// shots use the plain bullet sprite and a straight path.
			if(scene.ranged)
			{
				animateRanged(enemyT, null, dmg.ToString(), delegate
				{
					// Checked after the hit has landed. At zero health the timer stops and the
					// event is closed before the losing animation.
					if(wandererT.GetComponent<Status>().hp<=0)
					{
						_enemyAttackTimer.Stop();
						endEvent();
						looseCombat();
					}
				});
			}
			else
			{
				animateMelee(enemyT, null, dmg.ToString(), delegate
				{
					if(wandererT.GetComponent<Status>().hp<=0)
					{
						_enemyAttackTimer.Stop();
						endEvent();
						looseCombat();
					}
				});
			}
			
		}

		StartCoroutine(_enemyAttackTimer.Start());
	}
	
	/// <summary>
	/// Disables the buttons, snaps the wanderer home, then drops it to y -440 over 1.2 s after a 1
	/// s pause before die runs.
	/// </summary>
	void looseCombat()
	{
		HOTween.Kill(wandererT);
		
		Vector3 pos1 = wandererT.localPosition;
		pos1.x = -180;
		wandererT.localPosition = pos1;
		pos1.y = -440;
		makeAllBtnEnable(false);

		TweenParms parms = new TweenParms()
			.Prop("localPosition", pos1)
				.Ease(EaseType.Linear)
				.Delay(1)
				.OnComplete (delegate
			{
				die();
			});
		HOTween.To(wandererT, 1.2f, parms);
	}

	/// <summary>
	/// Every child of Child/buttons must carry a CoolingBtn, which holds for the buttons
	/// startCombat makes. When enabling, a button with a cost is re-enabled as soon as any one cost
	/// item is affordable; a button with no cost is always re-enabled.
	/// </summary>
	void makeAllBtnEnable(bool enable)
	{
		Transform buttonsT = combatPopUp.transform.Find("Child/buttons");
		
		foreach (Transform buttonT in buttonsT) 
		{
			CoolingBtn cBtn = buttonT.GetComponent<CoolingBtn>();
			if(enable)
			{
				if(cBtn.cost != null)
				{
					foreach (string k in cBtn.cost.Keys) 
					{
						if(GameManager.Instance.getOutfit(k) >= cBtn.cost[k])
						{
							cBtn.setDisable(false);
							break;
						}
					}
				}
				else
				{
					cBtn.setDisable(false);
				}
			}
			else
			{
				cBtn.setDisable(true);
			}
		}
	}

	/// <summary>
	/// The cooldown argument only chooses the kind of button. 0 gives a plain button for
	/// after-fight screens, and anything else gives a combat button timed by _EAT_COOLDOWN.
	/// </summary>
	void createEatMeatButton( Transform btns, float cooldown)
	{
		if(cooldown == 0)
		{
			GameObject button = Instantiate(Resources.Load("Prefabs/eventBtn")) as GameObject;
			button.name = "eat";
		
			NGUIBtn buttonBtn = button.GetComponent<NGUIBtn>();
			buttonBtn.target = this.gameObject;
			buttonBtn.message = "eatMeat";
			
			buttonBtn.GetComponentInChildren<UILabel>().text = GameManager.Instance.getString("eat meat");

			button.transform.parent = btns;
			button.transform.localScale = Vector3.one;
			button.transform.localPosition = Vector3.zero;
			
			if(GameManager.Instance.getOutfit("cured meat")==0)
			{
				buttonBtn.setDisable(true);
			}
		}
		else 
		{
			GameObject button = Instantiate(Resources.Load("Prefabs/coolBtn")) as GameObject;
			button.name = "eat";

			button.transform.parent = btns;
			button.transform.localScale = Vector3.one;
			
			CoolingBtn buttonBtn = button.GetComponent<CoolingBtn>();
			buttonBtn.target = this.gameObject;
			buttonBtn.message = "eatMeat";
			buttonBtn.cooltime = _EAT_COOLDOWN;

			// The cost lets makeAllBtnEnable keep this button off after a stun when no meat is
			// left.
			buttonBtn.cost = new Dictionary<string, float>() {{"cured meat", 1}};
			
			buttonBtn.GetComponentInChildren<UILabel>().text = GameManager.Instance.getString("eat meat");

			button.transform.localPosition = Vector3.zero;
		
			if(GameManager.Instance.getOutfit("cured meat") == 0)
			{
				buttonBtn.setDisable(true);
			}
		}
	}
	
	/// <summary>
	/// Mirrors createEatMeatButton: 0 gives a plain button, and any other value gives a cooling
	/// button timed by _MEDS_COOLDOWN that costs one medicine.
	/// </summary>
	void createUseMedsButton(Transform btns, float cooldown)
	{
		if(cooldown == 0)
		{

			GameObject button = Instantiate(Resources.Load("Prefabs/eventBtn")) as GameObject;
			button.name = "meds";
			NGUIBtn buttonBtn = button.GetComponent<NGUIBtn>();
			buttonBtn.target = this.gameObject;
			buttonBtn.message = "useMeds";
			
			buttonBtn.GetComponentInChildren<UILabel>().text = GameManager.Instance.getString("use meds");

			button.transform.parent = btns;
			button.transform.localScale = Vector3.one;
			button.transform.localPosition = Vector3.zero;
			
			if(GameManager.Instance.getOutfit("medicine")==0)
			{
				buttonBtn.setDisable(true);
			}
		}
		else {
			GameObject button = Instantiate(Resources.Load("Prefabs/coolBtn")) as GameObject;
			button.name = "meds";
			
			button.transform.parent = btns;
			button.transform.localScale = Vector3.one;
			
			CoolingBtn buttonBtn = button.GetComponent<CoolingBtn>();
			buttonBtn.target = this.gameObject;
			buttonBtn.message = "useMeds";
			buttonBtn.cooltime = _MEDS_COOLDOWN;
			
			buttonBtn.cost = new Dictionary<string, float>() {{"medicine", 1}};

			buttonBtn.GetComponentInChildren<UILabel>().text = GameManager.Instance.getString("use meds");
			
			button.transform.localPosition = Vector3.zero;
			
			if(GameManager.Instance.getOutfit("medicine") == 0)
			{
				buttonBtn.setDisable(true);
			}
		}
	}
	
	/// <summary>
	/// Builds one cooling attack button named after the weapon key; useWeapon later reads that name
	/// back to find the weapon's stats.
	/// </summary>
	void createAttackButton(Transform btns, string weaponName)
	{
		weaponParam w = Weapons[weaponName];
		
		int cooldown = w.cooldown;

		if(w.type=="unarmed" && GameManager.Instance.perks.ContainsKey("unarmed master"))
		{
			// The unarmed master perk halves the cooldown with integer division, so 3 becomes 1.
			cooldown = cooldown/2;
		}


		GameObject button = Instantiate(Resources.Load("Prefabs/coolBtn")) as GameObject;
		button.name = weaponName;
		
		button.transform.parent = btns;
		button.transform.localScale = Vector3.one;
		
		CoolingBtn buttonBtn = button.GetComponent<CoolingBtn>();
		buttonBtn.target = this.gameObject;
		buttonBtn.message = "useWeapon";
		if(!GameManager.Instance.debugMode)
		{
			buttonBtn.cooltime = cooldown;
		}
		else
		{
			buttonBtn.cooltime = 0.5f;
		}
		buttonBtn.cost = w.cost;
		
		AudioClip combatSound = Resources.Load("Sounds/" + w.verb, typeof(AudioClip)) as AudioClip;
		if(combatSound!=null)
		{
			// The grenade gets no press sound; other weapons play the clip named by their verb
			// when one exists.
			if(weaponName != "grenade")
			{
				buttonBtn.btn_sound = combatSound;
			}
		}
		
		buttonBtn.GetComponentInChildren<UILabel>().text = GameManager.Instance.getString(weaponName);
		
		button.transform.localPosition = Vector3.zero;
		
		// Only weapons with numeric damage above 0 count as weapon buttons when useWeapon looks
		// for another usable weapon.
		if(w.damage.Length<4 && int.Parse(w.damage)>0)
		{
			buttonBtn.weaponButton=true;
		}
		
		if(w.cost != null)
		{
			// The button starts disabled if any single cost item is short.
			foreach(string c in w.cost.Keys)
			{
				if(GameManager.Instance.getOutfit(c) < w.cost[c])
				{
					buttonBtn.setDisable(true);
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Shows text at y 220 over the fighter, floats it up 100 units over 1.5 s and fades it over
	/// 1.3 s after 0.2 s. It is destroyed when the move ends, and heals are drawn green.
	/// </summary>
	void drawFloatText(string text, Transform p, bool plus=false)
	{
		GameObject floatText = Instantiate(Resources.Load("Prefabs/floatText")) as GameObject;
		UILabel label = floatText.GetComponent<UILabel>();
		
		if(plus) label.color = Color.green;
		
		Vector3 pos = floatText.transform.localPosition;
		pos.y = 220;
		label.text = text;
		
		floatText.transform.parent = p;
		floatText.transform.localScale = Vector3.one;
		floatText.transform.localPosition = pos;
		
		TweenParms parms2 = new TweenParms()
			.Prop("alpha", 0);
		HOTween.To(label, 1.3f, parms2.Delay(0.2f));
		
		pos.y += 100;
		
		TweenParms parms = new TweenParms()
			.Prop("localPosition", pos)
				.OnComplete(delegate
			{
				Destroy(floatText);
			});
		HOTween.To(floatText.transform, 1.5f, parms);
	}
	
	/// <summary>
	/// Called from both the combat cooling button and the plain after-fight button, so disabling
	/// checks for either component.
	/// </summary>
	void eatMeat(GameObject g)
	{
		if(GameManager.Instance.getOutfit("cured meat") > 0)		
		{
			AudioClip breathNoise = Resources.Load("Sounds/eat", typeof(AudioClip)) as AudioClip;
			GameManager.Instance.Effect_sound(breathNoise);

			GameManager.Instance.addOutfit("cured meat", -1);
			updateSupplies();

			if(GameManager.Instance.getOutfit("cured meat") == 0)
			{
				CoolingBtn coolbtn = g.GetComponent<CoolingBtn>();
				if(coolbtn != null) coolbtn.setDisable(true);
				else g.GetComponent<NGUIBtn>().setDisable(true);
			}
			
			int h2p = health;
			h2p += meatHeal();
			// Caps the heal at maximum health; for example, 8 + 8 with a maximum of 10 gives 10.
			h2p = (h2p > getMaxHealth()) ? getMaxHealth() : h2p;
			setHp(h2p);
			
			// Outside a fight the wanderer display may not exist, so the Status and floating text
			// are updated only while an event is active.
			if(activeEvent() != null && wandererT != null)
			{
				Status s = wandererT.GetComponent<Status>();
				s.hp = h2p;
				updateFighterDiv(wandererT);
				drawFloatText("+"+meatHeal(), wandererT, true);
			}
		}
	}
	
	/// <summary>
	/// Works like eatMeat with medsHeal instead of meatHeal, and plays the same eat sound after
	/// healing.
	/// </summary>
	void useMeds(GameObject g)
	{
		if(GameManager.Instance.getOutfit("medicine") > 0)
		{
			GameManager.Instance.addOutfit("medicine", -1);
			updateSupplies();

			if(GameManager.Instance.getOutfit("medicine") == 0)
			{
				CoolingBtn coolbtn = g.GetComponent<CoolingBtn>();
				if(coolbtn != null) coolbtn.setDisable(true);
				else g.GetComponent<NGUIBtn>().setDisable(true);
			}
			
			int h2p = health;
			h2p += medsHeal();
			h2p = (h2p > getMaxHealth()) ? getMaxHealth() : h2p;
			setHp(h2p);
			
			if(activeEvent() != null && wandererT != null)
			{
				Status s = wandererT.GetComponent<Status>();
				s.hp = h2p;
				updateFighterDiv(wandererT);
				drawFloatText("+"+medsHeal(), wandererT, true);
			}
			
			AudioClip breathNoise = Resources.Load("Sounds/eat", typeof(AudioClip)) as AudioClip;
			GameManager.Instance.Effect_sound(breathNoise);
		}
	}
	
	void useWeapon(GameObject g)
	{
		// A press that cannot act has its cooldown cleared, so it does not count as an attack.
		if(won || dead || wandererT.GetComponent<Status>().stunned == true)
		{
			g.GetComponent<CoolingBtn>().clearCooldown();
			return;
		}
		string name = g.name;
		weaponParam wParam = Weapons[name];
		
		// Unarmed punches are counted; perks are granted when the count equals exactly 50, 150 and
		// 300.
		if(wParam.type=="unarmed")
		{
			GameManager.Instance.addCharacter("punches", 1);
			
			if(GameManager.Instance.getCharacter("punches") == 50 && !GameManager.Instance.character.ContainsKey("boxer"))
			{
				GameManager.Instance.addPerk("boxer");
			}
			else if(GameManager.Instance.getCharacter("punches") == 150 && !GameManager.Instance.character.ContainsKey("martial artist"))
			{
				GameManager.Instance.addPerk("martial artist");
			}
			else if(GameManager.Instance.getCharacter("punches") == 300 && !GameManager.Instance.character.ContainsKey("unarmed master"))
			{
				GameManager.Instance.addPerk("unarmed master");
			}
		}
		
		// All costs are checked before any is spent, and any shortfall aborts the attack entirely.
		// The weapon is flagged empty if the stock left afterwards cannot pay another shot.
		// Example with a cost of 1 bullet: holding 2 leaves 1, which is fine; holding 1 leaves 0,
		// so the button is disabled.
		if(wParam.cost != null)
		{
			Dictionary<string, float> ammoCount = new Dictionary<string, float>();
			bool outOfAmmo = false;
			
			foreach(string c in wParam.cost.Keys)
			{
				if(!GameManager.Instance.outfit.ContainsKey(c) || GameManager.Instance.getOutfit(c) < wParam.cost[c])
				{
					return;
				}
				ammoCount.Add(c, -wParam.cost[c]);
				
				if(GameManager.Instance.getOutfit(c) - wParam.cost[c] < wParam.cost[c])
				{
					outOfAmmo = true;
				}
			}

			foreach(string c in ammoCount.Keys)
			{
				GameManager.Instance.addOutfit(c, ammoCount[c]);
			}

			if(outOfAmmo)
			{
				g.GetComponent<CoolingBtn>().setDisable(true);
				
				// Looks for another enabled damaging weapon besides fists. If there is none and no
				// fists button exists yet, one is added so the player can still attack.
				bool anotherAmmo = false;
				foreach(Transform b in g.transform.parent)
				{
					CoolingBtn cb = b.GetComponent<CoolingBtn>();
					if(cb.weaponButton && !cb.Disabled && cb.transform.gameObject.name!="fists")
					{
						anotherAmmo = true;
						break;
					}
				}
				
				if(!anotherAmmo)
				{
					Transform fistBtn = g.transform.parent.Find("fists");
					if(fistBtn == null)
					{
						createAttackButton(g.transform.parent,"fists");
						g.transform.parent.GetComponent<UITable>().Reposition();
					}
					else
					{
						fistBtn.GetComponent<CoolingBtn>().setDisable(true);
					}
				}
			}
			
			updateSupplies();
		}
		
		// "-1" is the miss marker that the animations expect; a hit copies the weapon's damage
		// text.
		string damage = "-1";
		
		if(UnityEngine.Random.value <= getHitChance())
		{
			damage = wParam.damage;
			
			// Multipliers apply only to numeric damage and stack. Unarmed with boxer, martial
			// artist and unarmed master gives 2 × 3 × 2 = 12 times, so 1 becomes 12. Barbarian
			// melee floors 1.5 times, so 3 becomes 4.
			if(wParam.damage.Length<4)
			{
				// Boxing?
				if(wParam.type=="unarmed" && GameManager.Instance.perks.ContainsKey("boxer"))
				{
					damage = (int.Parse(damage)*2).ToString();
				}
				
				if(wParam.type=="unarmed" && GameManager.Instance.perks.ContainsKey("martial artist"))
				{
					damage = (int.Parse(damage)*3).ToString();
				}
				
				if(wParam.type=="unarmed" && GameManager.Instance.perks.ContainsKey("unarmed master"))
				{
					damage = (int.Parse(damage)*2).ToString();
				}

				if(wParam.type=="melee" && GameManager.Instance.perks.ContainsKey("barbarian"))
				{
					damage = Mathf.FloorToInt(int.Parse(damage) * 1.5f).ToString();
				}
			}
		}
		
		if(wParam.type=="ranged")
		{
			// The win check runs after the hit is applied, so winFight fires on the blow that
			// brings the enemy to 0.
			animateRanged(wandererT, name, damage, delegate
              {
                  if(enemyT != null && enemyT.GetComponent<Status>().hp <= 0)
                      winFight();
              });
		}
		else
		{
			animateMelee(wandererT, name, damage, delegate
             {
                 if(enemyT != null && enemyT.GetComponent<Status>().hp <= 0)
                     winFight();
             });
		}
	}
	
	/// <summary>
	/// The fighter lunges 280 units toward the other side and applies the hit at the far point. It
	/// then returns to a fixed home x (-180 or 180) and runs the callback. Using fixed home
	/// positions keeps repeated or interrupted lunges from drifting.
	/// </summary>
	void animateMelee(Transform fighter, string weaponName, string dmg, Action callback)
	{
		Transform opposite;
		Vector3 endPos = fighter.localPosition;
		Vector3 startPos = fighter.localPosition;
		
		if(fighter.gameObject.name=="wanderer")
		{
			opposite = enemyT;
			startPos.x = -180;
			endPos.x = startPos.x + 280;
		}
		else
		{
			opposite = wandererT;
			startPos.x = 180;
			endPos.x = startPos.x - 280;
		}
		
		Status enemy = opposite.GetComponent<Status>();
		
		TweenParms parms = new TweenParms()
			.Prop("localPosition", endPos)
				.Ease(EaseType.EaseOutBack)
				.OnComplete(delegate
				{
					// An attack already in flight when the fight ends does nothing.
					if(won || dead) return;

					int opposite_hp = enemy.hp;
					string notation = string.Empty;
					
					// A stun freezes the target for STUN_DURATION. When the wanderer is stunned,
					// its buttons go dark for that time and are then re-enabled through
					// makeAllBtnEnable.
					if(dmg == "stun")
					{
						Utils.getChildGameObject(opposite, "stun").SetActive(true);
						if(fighter.gameObject.name == "enemy")
						{
							makeAllBtnEnable(false);
							
						}
						
						enemy.stunned = true;
						StartCoroutine(Timer.Start(STUN_DURATION, false, delegate
						{
							Utils.getChildGameObject(opposite, "stun").SetActive(false);
							if(fighter.gameObject.name == "enemy")
							{
								makeAllBtnEnable(true);
								
							}
							
							enemy.stunned = false;
						}));
					}
					else if(int.Parse(dmg) < 0)
					{
						notation = GameManager.Instance.getString("miss");
						dmg = "0";
						GameManager.Instance.Effect_sound(missSound);
					}
					else
					{
						notation = "-" + dmg;
						// Health is floored at 0, for example 3 - 5 gives 0. A hit on the wanderer
						// also updates trip health through setHp.
						opposite_hp = opposite_hp - int.Parse(dmg) < 0 ? 0 : opposite_hp - int.Parse(dmg);

						enemy.hp = opposite_hp;
						
						if(fighter.gameObject.name == "enemy")
						{
							setHp(opposite_hp);
						}
						
						updateFighterDiv(opposite);
						makeOppositeAttacked(opposite, weaponName);
					}
					
					if(notation.Length>0)
					{
						drawFloatText(notation, opposite);
					}
					
					TweenParms parms2 = new TweenParms()
						.Prop("localPosition", startPos)
							.Ease(EaseType.Linear)
							.OnComplete(delegate
							{
								callback();
							});
					HOTween.To(fighter, _FIGHT_SPEED, parms2);
				});
		// Killing before starting stops any unfinished lunge on this fighter from overlapping the
		// new one.
		HOTween.Kill(fighter);
		HOTween.To(fighter, _FIGHT_SPEED, parms);
	}
	
	/// <summary>
	/// Fires a bullet object 420 units toward the opponent. When it arrives it destroys itself,
	/// applies the same stun, miss or damage rules as animateMelee, and runs the callback.
	/// </summary>
	void animateRanged(Transform fighter, string weaponName, string dmg, Action callback)
	{
		Transform opposite;
		Vector3 endPos = fighter.localPosition;
		
		if(fighter.gameObject.name=="wanderer")
		{
			opposite = enemyT;
			endPos.x += 420;
		}
		else
		{
			opposite = wandererT;
			endPos.x -= 420;
		}
		
		Status enemy = opposite.GetComponent<Status>();
		
		GameObject bullet = Instantiate(Resources.Load("Prefabs/bullet")) as GameObject;
		UI2DSprite b = bullet.GetComponent<UI2DSprite>();
		// spd is the flight time, so the grenade (6×) and bolas (4×) fly slower than the default
		// 2×.
		float spd = _FIGHT_SPEED * 2;
		switch(weaponName)
		{
		case "laser rifle":
			b.sprite2D = laser;
			b.MakePixelPerfect();
			break;
		case "grenade":
			b.sprite2D = grenade;
			b.MakePixelPerfect();
			spd = _FIGHT_SPEED * 6;
			break;
		case "bolas":
			b.sprite2D = bolas;
			b.MakePixelPerfect();
			spd = _FIGHT_SPEED * 4;
			break;
		}
		
		bullet.name = "bullet";
		bullet.transform.parent = opposite.parent;
		bullet.transform.localPosition = fighter.localPosition;
		// The sprite faces the direction of travel. The wanderer at -180 aims at 240 (positive,
		// normal scale), and the enemy at 180 aims at -240 (flipped).
		if(endPos.x > 0)
		{
			bullet.transform.localScale = Vector3.one;
		}
		else
		{
			bullet.transform.localScale = new Vector3(-1,1,1);
		}
		
		TweenCallback calc = delegate
		{
			Destroy(bullet);
			
			// The bullet is removed even when the fight has already ended.
			if(won || dead) return;
			
			int opposite_hp = enemy.hp;
			string notation = string.Empty;
			if(dmg == "stun")
			{
				Utils.getChildGameObject(opposite, "stun").SetActive(true);
				if(fighter.gameObject.name == "enemy")
				{
					makeAllBtnEnable(false);
				}
				
				enemy.stunned = true;
				StartCoroutine(Timer.Start(STUN_DURATION, false, delegate
				{
					Utils.getChildGameObject(opposite, "stun").SetActive(false);
					if(fighter.gameObject.name == "enemy")
					{
						makeAllBtnEnable(true);
					}
					
					enemy.stunned = false;
				}));
			}
			else if(int.Parse(dmg) < 0)
			{
				notation = GameManager.Instance.getString("miss");
				dmg = "0";
				GameManager.Instance.Effect_sound(missSound);
			}
			else
			{
				notation = "-" + dmg;
				opposite_hp = opposite_hp - int.Parse(dmg) < 0 ? 0 : opposite_hp - int.Parse(dmg);
				
				enemy.hp = opposite_hp;
				if(fighter.gameObject.name == "enemy")
				{
					setHp(opposite_hp);
				}
				
				updateFighterDiv(opposite);
				makeOppositeAttacked(opposite, weaponName);
			}
			
			if(notation.Length>0)
			{
				drawFloatText(notation, opposite);
			}

			callback();
		};
		
		TweenParms parms;
		
		// Grenade and bolas arc through a raised point 260 short of the target before landing 30
		// short. For the wanderer at -180 that is (-20, 100) and then (210, 0). These offsets
		// assume a left-to-right throw, which only the wanderer's named weapons use.
		if(weaponName == "grenade")
		{
			Vector3[] path = new Vector3[2];
			path[0] = endPos;
			path[0].x -= 260;
			path[0].y += 100;
			path[1] = endPos;
			path[1].x -= 30;
			parms = new TweenParms()
				.Prop("localPosition", new PlugVector3Path(path,PathType.Linear))
					.Ease(EaseType.Linear)
					.OnComplete(calc);
		}
		else if(weaponName == "bolas")
		{
			Vector3[] path = new Vector3[2];
			path[0] = endPos;
			path[0].x -= 260;
			path[0].y += 80;
			path[1] = endPos;
			path[1].x -= 30;
			parms = new TweenParms()
				.Prop("localPosition", new PlugVector3Path(path,PathType.Linear))
					.Ease(EaseType.Linear)
					.OnComplete(calc);
			
			// The bolas spins one full turn per half flight, over two loops, so it finishes
			// spinning as it lands.
			HOTween.To(bullet.transform, spd/2, new TweenParms().Prop("localRotation", new Vector3(0,0,-360), true).Ease(EaseType.Linear).Loops(2));
		}
		else
		{
			parms = new TweenParms()
				.Prop("localPosition", endPos)
					.Ease(EaseType.Linear)
					.OnComplete(calc);
		}
		
		HOTween.To(bullet.transform, spd, parms);
	}
	void updateFighterDiv(Transform fighter)
	{
		Status fighterStatus = fighter.GetComponent<Status>();

		// The bar fill is hp over maxHp as a float, for example 7 / 10 gives 0.7.
		fighter.Find("HP").GetComponent<HealthBar>().fillAmount = (float)fighterStatus.hp / fighterStatus.maxHp;
		fighter.Find("HP/text").GetComponent<UILabel>().text = fighterStatus.hp + "/" + fighterStatus.maxHp;
	}
	
	/// <summary>
	/// Flashes the hit fighter red for 0.2 s, then shows the child effect named after the weapon
	/// after 0.04 s. If that child is missing, the generic "attacked" child is shown instead.
	/// </summary>
	void makeOppositeAttacked(Transform fighter, string weaponName)
	{

		UI2DSprite fighterImage = fighter.Find("Image").GetComponent<UI2DSprite>();
		fighterImage.color = Color.red;
		StartCoroutine(Timer.Start(0.2f, false, delegate
		{
			fighterImage.color = Color.white;
		}));
		
		GameObject effect = Utils.getChildGameObject(fighter, weaponName);
		if(effect != null)
		{
			StartCoroutine(Timer.Start(0.04f, false, delegate
			{
				effect.SetActive(true);
			}));
		}
		else
		{
			Utils.getChildGameObject(fighter,"attacked").SetActive(true);
		}
	}
	
	void winFight()
	{
		// A second hit callback after the win does nothing.
		if(won) return;
		
		// The first-kill achievement is tested before numkill is created, so it fires only once
		// ever.
		if(!GameManager.Instance.game.ContainsKey("numkill"))
		{
			GameManager.Instance.ToMobileNative("achieve","4");
			GameManager.Instance.showAchievmentPopup("killed the monster for the first time.");
		}
		
		GameManager.Instance.addGame("numkill",1);
		
		if(GameManager.Instance.getGame("numkill") == 200 && !GameManager.Instance.game.ContainsKey("fightking"))
		{
			GameManager.Instance.ToMobileNative("achieve","8");
			GameManager.Instance.addGame("fightking",1);
			GameManager.Instance.showAchievmentPopup("killed 200 monsters.");
		}

		// The enemy's maximum health is added to the lifetime enemy score.
		GameManager.Instance.addGame("enemyscore", enemyT.GetComponent<Status>().maxHp);
		GameManager.Instance.ToMobileNative("leader3", GameManager.Instance.getGame("enemyscore").ToString());
		
		string enemyname = combatPopUp.transform.Find("Child/battle/enemy/name").GetComponent<LocalText>().english;
		
		StartCoroutine(Timer.Start(1, false, delegate
		{
			string key = "enemy_death";
			if(enemyname == "blue dragon" || enemyname == "red dragon")
			{
				key = "dragon_death";
			}
			else if(enemyname == "goblin")
			{
				key = "goblin_death";
			}
			else if(enemyname == "golem")
			{
				key = "golem_death";
			}
			AudioClip snd = Resources.Load("Sounds/" + key, typeof(AudioClip)) as AudioClip;
			GameManager.Instance.Effect_sound(snd);
		}));
		
		makeAllBtnEnable(false);
		// won is set before the timer stops, so any attack or bullet still in flight is ignored.
		won = true;
		_enemyAttackTimer.Stop();
		HOTween.Kill(enemyT);

		Vector3 pos1 = enemyT.localPosition;
		pos1.x = 180;
		enemyT.localPosition = pos1;
		
		// The mystery man runs off to the right; every other enemy drops out of view.
		if(enemyname == "mystery man")
		{
			pos1.x = 600;
		}
		else
		{
			pos1.y = -440;
		}

		TweenParms parms = new TweenParms()
			.Prop("localPosition", pos1)
				.Ease(EaseType.Linear)
				.Delay(1)
				.OnComplete (delegate
				{
					// After the 1 s pause and 1.2 s exit, the story popup is refilled for the same
					// activeScene. It shows the death message if there is one, otherwise the scene
					// text, then any loot and buttons.
					combatPopUp.SetActive(false);

					if(!dead)
					{
						UI2DSprite image = worldEventPopUp.transform.Find("Child/image").GetComponent<UI2DSprite>();
						if(enemyname == "mystery man") {
							image.sprite2D = worldImage.runaway_mystery;
						}
						else {
							image.sprite2D = worldImage.walkImage;
						}
						
						image.MakePixelPerfect();

						
						scenesParam scene = activeEvent().scenes[activeScene];
						
						LocalText title = worldEventPopUp.transform.Find("Child/Title/Text").GetComponent<LocalText>();
						title.changeText(activeEvent().title);
						
						UITable description = worldEventPopUp.transform.Find("Child/descriptions").GetComponent<UITable>();
						Utils.DestroyAllChild(description.transform);
						
						if(scene.deathMessage != null)
						{
							GameObject eventlog = Instantiate(Resources.Load("Prefabs/eventlog")) as GameObject;
							LocalText lT = eventlog.GetComponent<LocalText>();
							lT.changeText(scene.deathMessage);
							
							eventlog.transform.parent = description.transform;
							eventlog.transform.localScale = Vector3.one;
							eventlog.transform.localPosition = Vector3.zero;
						}
						else if(scene.text != null)
						{
							foreach(string s in scene.text)
							{
								GameObject eventlog = Instantiate(Resources.Load("Prefabs/eventlog")) as GameObject;
								LocalText lT = eventlog.GetComponent<LocalText>();
								lT.changeText(s);
								
								eventlog.transform.parent = description.transform;
								eventlog.transform.localScale = Vector3.one;
								eventlog.transform.localPosition = Vector3.zero;
							}
						}
						
						description.Reposition();
						
						GameObject los = Utils.getChildGameObject(worldEventPopUp.transform.Find("Child"), "take");
						los.SetActive(true);
						
						UITable btns = worldEventPopUp.transform.Find("Child/buttons").GetComponent<UITable>();
						Utils.DestroyAllChild(btns.transform);
						
						if(scene.loot != null)
						{
							Utils.getChildGameObject(worldEventPopUp.transform.Find("Child"), "take").SetActive(true);
							drawLoot(btns, scene.loot);
						}
						else{
							Utils.getChildGameObject(worldEventPopUp.transform.Find("Child"), "take").SetActive(false);
						}
						
						// A scene with no buttons gets plain eat, meds and leave buttons, so the
						// player can always close the event.
						if(scene.buttons != null)
						{
							drawButtons(btns, scene);
						}
						else
						{
							createEatMeatButton(btns.transform, 0);

							if(GameManager.Instance.getOutfit("medicine") > 0)
							{
								createUseMedsButton(btns.transform, 0);
							}
						
							GameObject button = Instantiate(Resources.Load("Prefabs/eventBtn")) as GameObject;
							button.name = "leave";
							
							NGUIBtn buttonBtn = button.GetComponent<NGUIBtn>();
							buttonBtn.target = this.gameObject;
							buttonBtn.message = "leaveBtn";
							
							buttonBtn.GetComponentInChildren<UILabel>().text = GameManager.Instance.getString("leave");
							

							button.transform.parent = btns.transform;
							button.transform.localScale = Vector3.one;
							button.transform.localPosition = Vector3.zero;
						}
						
						btns.Reposition();
					}
				});
		HOTween.To(enemyT, 1.2f, parms);
	}
	
	/// <summary>
	/// Each loot entry rolls its chance on its own. A winning entry becomes a button named "loot_"
	/// plus the item key, with the amount left held in numLeft.
	/// </summary>
	void drawLoot(UITable btns, Dictionary<string, lootParam> lootList)
	{
		foreach(string k in lootList.Keys)
		{
			lootParam v = lootList[k];
			if(UnityEngine.Random.value < v.chance)
			{
				int num = (int)UnityEngine.Random.Range(v.min, v.max + 1);
				
				GameObject button = Instantiate(Resources.Load("Prefabs/eventBtn")) as GameObject;
				button.name = "loot_"+k;
				NGUIBtn buttonBtn = button.GetComponent<NGUIBtn>();
				buttonBtn.target = this.gameObject;
				buttonBtn.message = "getLoot";
				
				buttonBtn.numLeft = num;
				
				buttonBtn.GetComponentInChildren<UILabel>().text = GameManager.Instance.getString(k)+"["+num+"]";
				
				button.transform.parent = btns.transform;
				button.transform.localScale = Vector3.one;
				button.transform.localPosition = Vector3.zero;
			}
		}
	}
	
	/// <summary>
	/// Runs on a drop menu row. Six parents up from the row is the event popup's Child node that
	/// holds "buttons", and five parents up is the drop menu root, which is destroyed. The dropped
	/// amount joins an existing loot button for that item, or becomes a new one placed first.
	/// </summary>
	void dropStuff(GameObject btn)
	{
		string name = btn.name;
		int num = btn.GetComponent<NGUIBtn>().num;

		Transform loot = btn.transform.parent.parent.parent.parent.parent.parent.Find("buttons/loot_"+name);
		if(loot != null)
		{
			int numLeft = loot.GetComponent<NGUIBtn>().numLeft;
			numLeft+=num;
			loot.GetComponentInChildren<UILabel>().text = GameManager.Instance.getString(name)+"["+numLeft+"]";
			loot.GetComponent<NGUIBtn>().numLeft = numLeft;
		}
		else{
			UITable btns = btn.transform.parent.parent.parent.parent.parent.parent.Find("buttons").GetComponent<UITable>();
			
			GameObject button = Instantiate(Resources.Load("Prefabs/eventBtn")) as GameObject;
			button.name = "loot_"+name;
			NGUIBtn buttonBtn = button.GetComponent<NGUIBtn>();
			buttonBtn.target = this.gameObject;
			buttonBtn.message = "getLoot";
			buttonBtn.numLeft = num;
			
			buttonBtn.GetComponentInChildren<UILabel>().text = GameManager.Instance.getString(name)+"["+num+"]";
			
			button.transform.parent = btns.transform;
			button.transform.SetAsFirstSibling();
			button.transform.localScale = Vector3.one;
			button.transform.localPosition = Vector3.zero;
			
			btns.Reposition();
		}
		
		// The pack count is reduced directly by num; updateSupplies then refreshes the rows and
		// the free space.
		GameManager.Instance.outfit[name] -= num;

		Destroy(btn.transform.parent.parent.parent.parent.parent.gameObject);
		updateSupplies();
	}
	
	/// <summary>
	/// Takes one unit per press. The name is the button name without its five-character "loot_"
	/// prefix.
	/// </summary>
	void getLoot(GameObject btn)
	{
		string name = btn.name.Substring(5);
		UITable btns = btn.transform.parent.GetComponent<UITable>();
		
		if(btn.GetComponent<NGUIBtn>().numLeft > 0)
		{
			float w = PathTap.getWeight(name);
			int f = PathTap.getFreeSpace();
			int numLeft = btn.GetComponent<NGUIBtn>().numLeft;
				
			// The unit fits when its weight is within the free space; otherwise a drop menu offers
			// items to leave behind.
			if(w <= f)
			{
				int num = btn.GetComponent<NGUIBtn>().numLeft;
				num--;
				btn.GetComponent<NGUIBtn>().numLeft = num;
				if(num == 0)
				{
					// DestroyImmediate is used so the Reposition call that follows no longer lays
					// out the emptied button.
					DestroyImmediate(btn);
					btns.Reposition();
				}
				else{
					btn.GetComponentInChildren<UILabel>().text = GameManager.Instance.getString(name)+"["+num+"]";
				}
				
				GameManager.Instance.addOutfit(name,1);
				updateSupplies();
			}
			else if(w > f  && numLeft > 0)
			{
				GameObject dropMenu = Instantiate(Resources.Load("Prefabs/dropMenu")) as GameObject;
				dropMenu.name = "dropMenu";
				Vector3 pos = dropMenu.transform.localPosition;
				dropMenu.transform.parent = btns.transform.parent;
				dropMenu.transform.localScale = Vector3.one;
				dropMenu.transform.localPosition = pos;
				NGUITools.MarkParentAsChanged(dropMenu);
				
				dropMenu.transform.Find("Child/Title/CloseBtn").GetComponent<SpongeBtn>().target = this.gameObject;
				UITable dropBtns = dropMenu.transform.Find("Child/menu/SubPanel/Table").GetComponent<UITable>();
				
				foreach(string k in GameManager.Instance.outfit.Keys)
				{
					if(name==k) continue;
					float  kw = PathTap.getWeight(k);
					if(kw > 0)
					{
						// Works out how many units of item k free enough room, capped at what is
						// carried. Example: need 3, free 1, and k weighs 0.5 gives ceil(2 / 0.5) =
						// 4 units. If only 3 are carried, the offer is 3.
						int num = (int)Mathf.Ceil((w - f)/kw);
						if(num > GameManager.Instance.outfit[k])
						{
							num = (int)GameManager.Instance.outfit[k];
						}
						
						if(num > 0)
						{
							GameObject button = Instantiate(Resources.Load("Prefabs/eventBtn")) as GameObject;
							button.name = k;
							NGUIBtn buttonBtn = button.GetComponent<NGUIBtn>();
							buttonBtn.target = this.gameObject;
							buttonBtn.message = "dropStuff";
							buttonBtn.GetComponentInChildren<UILabel>().text = GameManager.Instance.getString(k) + " x" + num;
							
							button.transform.parent = dropBtns.transform;
							button.transform.localScale = Vector3.one;
							button.transform.localPosition = Vector3.zero;
							
							buttonBtn.num = num;
							
							UIDragScrollView dragScrollView = button.AddComponent<UIDragScrollView>();
							dragScrollView.scrollView = dropBtns.transform.parent.GetComponent<UIScrollView>(); 
						}
					}
				}
				dropBtns.Reposition();
				
				// When nothing can be dropped, the menu is removed straight away.
				if(dropBtns.transform.childCount == 0)
				{
					Destroy(dropMenu);
				}
			}
		}
	}
	
	/// <summary>
	/// A choice is shown disabled when its available check fails or any cost item is short;
	/// disabled buttons still show their label.
	/// </summary>
	void drawButtons(UITable btns, scenesParam scene)
	{
		foreach(string k in scene.buttons.Keys)
		{
			Buttons v = scene.buttons[k];
			
			GameObject button = Instantiate(Resources.Load("Prefabs/eventBtn")) as GameObject;
			NGUIBtn buttonBtn = button.GetComponent<NGUIBtn>();
			button.name = k;
			
			bool disabled = false;
			if( v.available != null && !v.available()) disabled=true;
			
			// Enough supply?
			if(!disabled && v.cost != null)
			{
				foreach(var cs in v.cost)
				{
					float have = GameManager.Instance.getOutfit(cs.Key);
					if(have < cs.Value)
					{
                    	disabled = true;
						break;
					}
				}
			}
			
			buttonBtn.setDisable(disabled);

			buttonBtn.eventBtn = v;
			buttonBtn.target = this.gameObject;
			buttonBtn.message = "buttonClick";
			
			UILabel label = button.GetComponentInChildren<UILabel>();
			label.text = GameManager.Instance.getString(k);
			
			button.transform.parent = btns.transform;
			button.transform.localScale = Vector3.one;
			button.transform.localPosition = Vector3.zero;
		}
	}
	
	/// <summary>
	/// Costs are deducted before onChoose, reward and notification run, then nextScene decides what
	/// follows. "end" closes the popup, "bossclear" clears the stage, and any other keys are a
	/// weighted pick.
	/// </summary>
	void buttonClick(GameObject g)
	{
		Buttons eb = g.GetComponent<NGUIBtn>().eventBtn;
		if(eb.cost != null)
		{
			foreach(var cost in eb.cost)
			{
				float amt = cost.Value;
				GameManager.Instance.addOutfit(cost.Key,-amt);
			}
			
			updateSupplies();
		}
		
		if(eb.onChoose!=null) eb.onChoose();
		if(eb.reward!=null) GameManager.Instance.addStoreM(eb.reward);
		if(eb.notification!=null) notify(eb.notification);

		if( eb.nextScene != null)
		{
			if(eb.nextScene.ContainsKey("end"))
			{
				if(b_drawRoad)
				{
					drawRoad();
				}
				endEvent();
				worldEventPopUp.SetActive(false);
			}
			else if(eb.nextScene.ContainsKey("bossclear"))
			{
				endEvent();
				clearStage();
			}
			else
			{
				// Loads the next scene
				float e = UnityEngine.Random.value;
				// Rolls e in [0, 1) and picks the scene with the smallest threshold above e, so
				// the thresholds act as cumulative bounds. Example: with {a: 0.3, b: 1}, e = 0.2
				// picks a and e = 0.5 picks b. If every threshold is at or below e, nothing loads.
				string ne = null;
				
				foreach(var s in eb.nextScene)
				{
					float c = s.Value;
					if(e < c)
					{
						if(ne == null || c < eb.nextScene[ne])
						{
							ne = s.Key;
						}
					}
				}
				
				if(ne != null)
				{
					loadScene(ne);
				}
				else
				{
					Debug.Log("ERROR: no suitable scene found");
				}
			}
		}
	}
	
	/// <summary>
	/// Closes the trip with a score equal to the number of revealed mask cells. That score sets the
	/// stage high score and a one-to-three star rating, and may unlock the next stage.
	/// </summary>
	public void clearStage()
	{
		GameManager.Instance.Effect_soundStop();
		GameManager.Instance.ToMobileNative("flurry", "stageclear&" + GameManager.Instance.currentstage);
		
		
		GameManager.Instance.addGame("explore", exploreWalk);
		GameManager.Instance.ToMobileNative("leader2", GameManager.Instance.getGame("explore").ToString());
		
		GameManager.Instance.BgAudio.Stop();
		worldEventPopUp.SetActive(false);
		BossClearPopup.SetActive(true);
		
		UI2DSprite BgAni = BossClearPopup.transform.Find("Child/BgAni").GetComponent<UI2DSprite>();
		HOTween.To(BgAni, 1.0f, new TweenParms().Prop("alpha", 0.4f).Delay(0.5f));
		
		int num = 0;
		for(int i = 0; i < GameManager.Instance.mask.Count; i++)
		{
			if((bool)GameManager.Instance.mask[i])
			{
				num++;
			}
		}
		
		int score = num;
		
		if(score > EncryptedPlayerPrefs.GetInt ("HighScore_"+GameManager.Instance.currentstage, 0))
		{
			EncryptedPlayerPrefs.SetInt ("HighScore_"+GameManager.Instance.currentstage, score);
			
			
		}
		else
		{
			// The "new" badge stays visible only when the high score was beaten.
			BossClearPopup.transform.Find("Child/Score/new").gameObject.SetActive(false);
		}
		
		BossClearPopup.transform.Find("Child/Score/score").GetComponent<UILabel>().text = score.ToString("#,##0");
		
		int starcount = EncryptedPlayerPrefs.GetInt ("Star_"+GameManager.Instance.currentstage, 0);
		
		int star = 1;
		
		// Stars come from the revealed fraction: above 0.8 gives 3, above 0.6 gives 2, otherwise
		// 1. Example: 70 of 100 cells gives 0.70, which shows as 70.00 % and earns 2 stars.
		float proper = (float)num / GameManager.Instance.mask.Count;
		
		BossClearPopup.transform.Find("Child/clear").GetComponent<UILabel>().text = string.Format("{0:P}   ", proper) + GameManager.Instance.getString("stage is cleared.");
		
		if(proper > 0.8f)
		{
			star = 3;
		}
		else if(proper > 0.6f)
		{
			star = 2;
		}

		GameObject star1 = BossClearPopup.transform.Find("Child/star/star1").gameObject;
		// Star 2 and star 3 take star 1's sprite only when earned; otherwise they keep the sprite
		// already set on them.
		Sprite sp = star1.transform.GetComponent<UI2DSprite>().sprite2D;
		
		star1.SetActive(false);
		GameObject star2 = BossClearPopup.transform.Find("Child/star/star2").gameObject;
		if(star > 1)
		{
			star2.transform.GetComponent<UI2DSprite>().sprite2D = sp;
		}
		star2.SetActive(false);
		GameObject star3 = BossClearPopup.transform.Find("Child/star/star3").gameObject;
		if(star > 2)
		{
			star3.transform.GetComponent<UI2DSprite>().sprite2D = sp;
		}
		star3.SetActive(false);
		
		StartCoroutine(DoStar(0.6f, star1, 0.7f));
		StartCoroutine(DoStar(0.9f, star2, 1));
		StartCoroutine(DoStar(1.2f, star3, 0.7f));
		
		// The saved star count only ever goes up.
		if (star > starcount) 
		{
			EncryptedPlayerPrefs.SetInt("Star_"+GameManager.Instance.currentstage, star);
		}
		
		// The next stage unlocks only when the current one is at or beyond the furthest reached,
		// up to 80.
		if(GameManager.Instance.currentstage >= GameManager.Instance.highstage && GameManager.Instance.highstage < 80) 
		{
			GameManager.Instance.highstage++;
			
			GameManager.Instance.setGame("highstage",GameManager.Instance.highstage);
		}
	}
	
	/// <summary>
	/// Waits, then shows the star and scales it up with an overshoot. The middle star grows to 1
	/// and the others to 0.7.
	/// </summary>
	IEnumerator DoStar (float delayTime, GameObject g, float size) 
	{
		yield return new WaitForSeconds(delayTime);
		g.SetActive(true);
		TweenParms parms2 = new TweenParms().Prop("localScale", new Vector3(size,size,1)).Ease(EaseType.EaseOutBack);
		HOTween.To(g.transform, 0.4f, parms2);
	}
	
	void bossClearBtnClick(GameObject g)
	{
		// The first press in a session without a "rating" record only opens the rating popup, and
		// the next press acts.
		if(GameManager.Instance.game.ContainsKey("rating") || aleadshowrating)
		{
			if(g.name == "map")
			{
				goHome(false);
				// The kept pack leaves the stores again, as at embark, since the map goes on to the next trip.
				foreach(string o in GameManager.Instance.outfit.Keys)
					GameManager.Instance.addStore(o, -GameManager.Instance.getOutfit(o));
				Application.LoadLevel("Map");
			}
			else if(g.name == "home")
			{
				goHome(true);
			}
		}
		else{
			aleadshowrating = true;

			GameManager.Instance.showRatingPopup();
		}
	}


	/// <summary>
	/// From a button in the popup's button table, three parents up is the event popup itself.
	/// </summary>
	void leaveBtn(GameObject g)
	{
		endEvent();
		g.transform.parent.parent.parent.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Three parents up from the drop menu's Child/Title/CloseBtn is the drop menu root, so a close
	/// press removes the whole menu.
	/// </summary>
	void PopUpDelete(GameObject g)
	{
		Destroy(g.transform.parent.parent.parent.gameObject);
	}
}
