/*
 * Drives the outfitting screen where the player packs supplies before leaving for the map. Awake
 * merges the room's craftables into the carryable list, clickSuppliesView slides the supply panel
 * in or out, and updateOutfitting builds or refreshes one row per armour, water and held tool or
 * weapon. The plus and minus buttons on each row call increaseSupply or decreaseSupply, which
 * change the GameManager outfit count and re-run updateOutfitting. Weight capacity and free space
 * are recomputed from the GameManager store and outfit on every call. OnEmbarkClick deducts the
 * packed amounts from the store and loads the Map scene.
 */
using Holoville.HOTween;
using UnityEngine;
using System.Collections.Generic;

public class PathTap : MonoBehaviour
{
	public LocalText PathText;

	public CoolingBtn EmbarkBtn;
	public UITable supplyTable;

	public UILabel free;

	/// <summary>
	/// Seconds of embark-button cooldown; Awake divides this by 30 in debug mode, so 120 becomes 4
	/// by integer division.
	/// </summary>
	public int DEATH_COOLDOWN = 120;

	/// <summary>
	/// Base carrying capacity; getCapacity adds a bonus on top of it for the best transport owned.
	/// </summary>
	static int DEFAULT_BAG_SPACE = 10;

	/// <summary>
	/// Each perk name maps to a "desc" text and a "notify" text.
	/// </summary>
	public static Dictionary<string, Dictionary<string, string>> Perks = new Dictionary<string, Dictionary<string, string>>{
		{"boxer", new Dictionary<string, string>{
				{"desc", "punches do more damage"},
				{"notify", "learned to throw punches with purpose"}
			}
		},
		{"martial artist", new Dictionary<string, string>{
				{"desc", "punches do even more damage."},
				{"notify", "learned to fight quite effectively without weapons"}
			}
		},
		{"unarmed master", new Dictionary<string, string>{
				{"desc", "punch twice as fast, and with even more force"},
				{"notify", "learned to strike faster without weapons"}
			}
		},
		{"barbarian", new Dictionary<string, string>{
				{"desc", "melee weapons deal more damage"},
				{"notify", "learned to swing weapons with force"}
			}
		},
		{"slow metabolism", new Dictionary<string, string>{
				{"desc", "go twice as far without eating"},
				{"notify", "learned how to ignore the hunger"}
			}
		},
		{"desert rat", new Dictionary<string, string>{
				{"desc", "go twice as far without drinking"},
				{"notify", "learned to love the dry air"}
			}
		},
		{"evasive", new Dictionary<string, string>{
				{"desc", "dodge attacks more effectively"},
				{"notify", "learned to be where they're not"}
			}
		},
		{"precise", new Dictionary<string, string>{
				{"desc", "land blows more often"},
				{"notify", "learned to predict their movement"}
			}
		},
		{"scout", new Dictionary<string, string>{
				{"desc", "see farther"},
				{"notify", "learned to look ahead"}
			}
		},
		{"stealthy", new Dictionary<string, string>{
				{"desc", "better avoid conflict in the wild"},
				{"notify", "learned how not to be seen"}
			}
		},
		{"gastronome", new Dictionary<string, string>{
				{"desc", "restore more health when eating"},
				{"notify", "learned to make the most of food"}
			}
		}
	};

	/// <summary>
	/// Per-unit weight of an item; getWeight treats any item missing here as weighing 1.
	/// </summary>
	public static Dictionary<string, float> Weight = new Dictionary<string, float>{
		{"bone spear", 2.0f},
		{"iron sword", 3.0f},
		{"steel sword", 5.0f},
		{"rifle", 5.0f},
		{"bullets", 0.1f},
		{"energy cell", 0.2f},
		{"laser rifle", 5.0f},
		{"bolas", 0.5f},
	};

	/// <summary>
	/// Starting set of items that can be packed; Awake adds the room's craftables to it, and only
	/// items typed "tool" or "weapon" get a row.
	/// </summary>
	private Dictionary<string, ItemCraftable> carryable = new Dictionary<string, ItemCraftable>() {
		{"cured meat", new ItemCraftable(){type="tool"}},
		{"bullets", new ItemCraftable(){type="tool"}},
		{"grenade", new ItemCraftable(){type="weapon"}},
		{"bolas", new ItemCraftable(){type="weapon"}},
		{"laser rifle", new ItemCraftable(){type="weapon"}},
		{"energy cell", new ItemCraftable(){type="tool"}},
		{"bayonet", new ItemCraftable(){type="weapon"}},
		{"charm", new ItemCraftable(){type="tool"}},
		{"medicine", new ItemCraftable(){type="tool"}}
	};

	void Awake()
	{ 
		if (GameManager.Instance.debugMode) {
			DEATH_COOLDOWN /= 30;
		}
		EmbarkBtn.cooltime = DEATH_COOLDOWN;

		// Dictionary.Add throws if a craftable has the same key as an item already listed above.
		foreach (KeyValuePair<string, ItemCraftable> item in GameManager.Instance.gameScene.room.Craftables)
		{
			carryable.Add (item.Key, item.Value);
		}
	}

	void clickSuppliesView(GameObject g)
	{
		// The tweened object is three levels above the table. A y above 1000 means the panel is
		// hidden at 1350, so it moves to 518 and its rows are refreshed before they come into
		// view.
		Vector3 pos = supplyTable.transform.parent.parent.parent.localPosition;
		if (pos.y > 1000) {
			pos.y = 518;
			updateOutfitting ();
		} else {
			pos.y = 1350;
		}

		HOTween.To(supplyTable.transform.parent.parent.parent, 0.5f, new TweenParms ().
			Prop ("localPosition", pos).
			OnComplete (() => {
			// After hiding, every row is destroyed and the scroll panel's position and clipOffset
			// are reset, so the next opening rebuilds the rows from the top.
			if (pos.y == 1350) {
				Utils.DestroyAllChild(supplyTable.transform);
				UIPanel panel = supplyTable.transform.parent.GetComponent<UIPanel>();
				Vector3 novpos = panel.transform.localPosition;
				novpos.y = 0;
				panel.transform.localPosition = novpos;
				panel.clipOffset = Vector2.zero;
			}
		}));
	}

	void updateOutfittingforinapp()
	{
		updateOutfitting ();
	}

	void updateOutfitting()
	{
		// armour
		string armour = "none";
		// Only the best armour is shown, checked in the order steel, iron, leather.
		if (GameManager.Instance.getStore("s armour") > 0) {
			armour = "steel";
		} else if (GameManager.Instance.getStore("i armour") > 0) {
			armour = "iron";
		} else if (GameManager.Instance.getStore("l armour") > 0) {
			armour = "leather";
		}

		// Rows are found by a GameObject name equal to the item key, so an existing row is reused
		// and only a missing one is instantiated.
		Transform t = supplyTable.transform.Find("armour");
		GameObject slot = null;
		if (t == null) {
			slot = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/supply"));
			slot.transform.parent = supplyTable.transform;
			slot.transform.localScale = Vector3.one;
			slot.transform.localPosition = Vector3.zero;
			slot.name = "armour";
			
			slot.transform.Find("name").GetComponent<LocalText>().changeText("armour");	
			slot.transform.Find("name/num").GetComponent<UILabel>().text = GameManager.Instance.getString(armour);
			
			// Armour and water rows only display a value, so their buttons, weight, availability
			// and arrow are hidden.
			slot.transform.Find("child/updown").gameObject.SetActive(false);
			slot.transform.Find("child/weight").gameObject.SetActive(false);
			slot.transform.Find("child/available").gameObject.SetActive(false);
			slot.transform.Find("child/available").gameObject.SetActive(false);
			slot.transform.Find("name/arrow").gameObject.SetActive(false);
		} else {
			slot = t.gameObject;
			slot.transform.Find ("name/num").GetComponent<UILabel>().text = GameManager.Instance.getString (armour);
		}

		t = supplyTable.transform.Find("water");
		if (t == null) {
			slot = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/supply"));
			slot.transform.parent = supplyTable.transform;
			slot.transform.localScale = Vector3.one;
			slot.transform.localPosition = Vector3.zero;
			slot.name = "water";
			
			slot.transform.Find("name").GetComponent<LocalText>().changeText("water");	
			slot.transform.Find("name/num").GetComponent<UILabel>().text = World.getMaxWater().ToString();		
			
			slot.transform.Find("child/updown").gameObject.SetActive(false);
			slot.transform.Find("child/weight").gameObject.SetActive(false);
			slot.transform.Find("child/available").gameObject.SetActive(false);
			slot.transform.Find("name/arrow").gameObject.SetActive(false);
		} else {
			slot = t.gameObject;
			slot.transform.Find ("name/num").GetComponent<UILabel>().text = World.getMaxWater().ToString();
		}

		// Free space is taken once before the loop, so every row's plus button is judged against
		// the same value.
		int freeSpace = getFreeSpace ();

		foreach (string o in carryable.Keys)
		{
			ItemCraftable item = carryable[o];
			float num = GameManager.Instance.getStore (o);
			float curr = GameManager.Instance.getOutfit (o);
			// The clamp only affects what is displayed; the outfit count itself is left unchanged.
			// With 2 in store and 3 packed, the row shows 2 packed and 0 available.
			if (curr > num) curr = num;
			float avail = GameManager.Instance.getStore (o);

			t = supplyTable.transform.Find(o);
			// Items of any other type never get a row, and an existing row for such an item is
			// removed once its store count is zero.
			if (item.type == "tool" || item.type == "weapon") {
				if (num > 0) {
					if (t == null) {
						slot = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/supply"));
						slot.transform.parent = supplyTable.transform;
						slot.transform.localScale = Vector3.one;
						slot.transform.localPosition = Vector3.zero;
						slot.name = o;
						
						slot.transform.Find("name").GetComponent<LocalText>().changeText(o);
						slot.transform.Find("name/num").GetComponent<UILabel>().text = curr.ToString();
						
						GameObject weight = slot.transform.Find("child/weight").gameObject;
						weight.transform.GetComponent<LocalText>().changeText(weight.name);
						weight.transform.Find("Num").GetComponent<UILabel>().text = getWeight(o).ToString();

						GameObject available = slot.transform.Find("child/available").gameObject;
						available.transform.GetComponent<LocalText>().changeText(available.name);
						available.transform.Find("Num").GetComponent<UILabel>().text = (avail - curr).ToString();
					} else {
						slot = t.gameObject;
						slot.transform.Find ("name/num").GetComponent<UILabel>().text = curr.ToString();

						GameObject weight = slot.transform.Find("child/weight").gameObject;
						weight.transform.GetComponent<LocalText>().changeText(weight.name);
						weight.transform.Find("Num").GetComponent<UILabel>().text = getWeight(o).ToString();
						
						GameObject available = slot.transform.Find("child/available").gameObject;
						available.transform.GetComponent<LocalText>().changeText(available.name);
						available.transform.Find("Num").GetComponent<UILabel>().text = (avail - curr).ToString();
					}
				

					// The buttons send these message names to this component; the handlers find
					// the item name by climbing from the button up to the row.
					SpongeBtn up = slot.transform.Find("child/updown/+").GetComponent<SpongeBtn>();
					up.target = gameObject;
					up.message = "increaseSupply";
					
					SpongeBtn down = slot.transform.Find("child/updown/-").GetComponent<SpongeBtn>();
					down.target = gameObject;
					down.message = "decreaseSupply";

					// Plus is disabled when every held unit is packed or one more unit would not
					// fit. Free space is a truncated int, so 0.5 left becomes 0 and even bolas at
					// 0.5 cannot be added.
					if (curr >= avail || getWeight(o) > freeSpace) {
						up.setDisable(true);
					} else {
						up.setDisable(false);
					}

					if (curr == 0) {
						down.setDisable(true);
					} else {
						down.setDisable(false);
					}
				} else {
					// A row is destroyed only when the store count is exactly zero.
					if (num == 0 && t != null) GameObject.Destroy(t.gameObject);
				}
			} else {
				if (num == 0) {
					if (t != null) GameObject.Destroy(t.gameObject);
				}
			}
		}

		// Destroy takes effect at the end of the frame, so repositioning after a short delay keeps
		// removed rows from taking up space in the layout.
		StartCoroutine(Timer.Start(0.2f, false, () => {
			supplyTable.Reposition();
		}));

		// Embarking requires at least one cured meat to be packed.
		if (GameManager.Instance.getOutfit ("cured meat") > 0) {
			EmbarkBtn.setDisable (false);
		} else {
			EmbarkBtn.setDisable (true);
		}

		free.text = string.Format (GameManager.Instance.getString ("free {0}/{1}"), freeSpace, getCapacity ());
	}



	void increaseSupply(GameObject g)
	{
		// The button sits under row/child/updown, so the third parent is the row, whose name is
		// the item key.
		string thing = g.transform.parent.parent.parent.name;
		if (getFreeSpace () >= getWeight (thing))
			GameManager.Instance.addOutfit (thing, 1);

		updateOutfitting ();
	}

	void decreaseSupply(GameObject g)
	{
		string thing = g.transform.parent.parent.parent.name;
		float val = GameManager.Instance.getOutfit (thing);
		// The packed count never goes below zero.
		if (val > 0)
			GameManager.Instance.addOutfit (thing, -1);
		
		updateOutfitting ();
	}

	void OnEmbarkClick(GameObject obj)
	{
		// Deduct
		foreach( string o in GameManager.Instance.outfit.Keys)
		{
			// The whole packed amount leaves the store at once.
			GameManager.Instance.addStore(o, -GameManager.Instance.getOutfit(o));
		}
		Application.LoadLevel("Map");
	}

	/// <summary>
	/// Weight of one unit, or 1 for any item not listed in Weight.
	/// </summary>
	public static float getWeight(string thing)
	{
		if (Weight.ContainsKey (thing))
			return Weight [thing];
		return 1;
	}

	public static int getCapacity()
	{
		// Only the largest transport counts, and bonuses are not added together: convoy gives 70,
		// wagon 40, rucksack 20, and otherwise the capacity is 10.
		if (GameManager.Instance.getStore ("convoy") > 0) {
			return DEFAULT_BAG_SPACE + 60;
		} else if (GameManager.Instance.getStore ("wagon") > 0) {
			return DEFAULT_BAG_SPACE + 30;
		} else if (GameManager.Instance.getStore ("rucksack") > 0) {
			return DEFAULT_BAG_SPACE + 10;
		}
		return DEFAULT_BAG_SPACE;
	}

	/// <summary>
	/// Free space is capacity minus the sum of count × weight, with the result truncated toward
	/// zero. With capacity 10, one rifle and 3 bullets give 10 − 5.3 = 4.7, which becomes 4.
	/// Overpacking by 0.5 gives −0.5, which becomes 0.
	/// </summary>
	public static int getFreeSpace()
	{
		float total = 0.0f;

		if (GameManager.Instance.outfit.Count > 0) {
			foreach (string o in GameManager.Instance.outfit.Keys) {
				float num = GameManager.Instance.getOutfit (o);
				total += num * getWeight (o);
			}
		}

		return (int)(getCapacity() - total);
	}
}
