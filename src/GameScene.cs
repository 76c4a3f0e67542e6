/*
 * Runs the main play screen. The fire, the room temperature and the stranger-to-builder
 * progression each run on an Invoke timer. The inventory tables, the message log and the
 * build/craft/buy popup are kept in step with the GameManager stores, and the room, outside, path
 * and ship views slide in and out. Persistent state lives in the string-keyed GameManager.Instance
 * dictionaries (game, stores, buildings, perks); this component holds only timers, the Room data
 * object, view references and one saved position. Awake must run before Start, because it creates
 * the Room, scales its delays and registers this component with GameManager. Handlers such as
 * OnFireClick, OnTapClick, build and buy change those dictionaries and then call notify,
 * ItemReposition or updatebuildPopUp to redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;


/// <summary>
/// Awake points GameManager.Instance.gameScene at each new instance, so other code reaches
/// whichever instance woke last.
/// </summary>
public class GameScene : MonoBehaviour
{
    /// <summary>
    /// Title label that setTitle switches between the dark-room and firelit-room texts.
    /// </summary>
    public LocalText RoomText;
    /// <summary>
    /// Parent of the log lines that notify creates. It holds at most about 21 lines before the
    /// oldest is destroyed.
    /// </summary>
    public UITable QuestTable;
    /// <summary>
    /// Inventory root. Its grandparent is the sliding panel that the OnShow handlers and OnBackHome
    /// re-parent between scenes, and that InvenArowClick slides in and out.
    /// </summary>
    public UITable ItemsTable;
    /// <summary>
    /// Rows of the build/craft/buy popup. Its great-grandparent is the popup view that is moved to
    /// y 1350 (hidden) or 518 (shown).
    /// </summary>
    public UITable builderTable;

    /// <summary>
    /// Scene roots. Only the room stays active all the time; the other three are switched on just
    /// before they slide in and switched off after they slide out.
    /// </summary>
    public GameObject RoomScene;
    public GameObject OutsideScene;
    public GameObject PathScene;
    public GameObject ShipScene;
    public OutsideTap outsideCode;
    /// <summary>
    /// These views are parked at the same off-screen position as the builder popup whenever a tab
    /// is tapped.
    /// </summary>
    public Transform workerView;
    public Transform supplyView;
    public Transform dragonView;

    /// <summary>
    /// Each table sits three transforms below the container that ItemReposition toggles, and two
    /// below the panel that updateStoresView switches on.
    /// </summary>
    public UITable villageTable;
    public UITable storesTable;
    public UITable perksTable;
    public UITable weaponsTable;

    /// <summary>
    /// Tab buttons. All but roomTap stay hidden until Start, unlockForest or openPath reveals them.
    /// </summary>
    public GameObject roomTap;
    public GameObject outsideTap;
    public GameObject pathTap;
    public GameObject shipTap;
    public GameObject buildBtn;
    public GameObject craftBtn;
    public GameObject buyBtn;
    /// <summary>
    /// Lock overlays on the tabs: index 0 outside, 1 path, 2 ship. Each is hidden when its tab is
    /// unlocked.
    /// </summary>
    public GameObject[] tapLock;

    /// <summary>
    /// The GameObject name of this button doubles as its mode flag: updateButton sets it to
    /// "lightBtn" or "stokeBtn", and OnFireClick branches on it.
    /// </summary>
    public CoolingBtn lightBtn;

    /// <summary>
    /// Popup title icons: index 0 for build, 1 for craft, 2 for buy.
    /// </summary>
    public Sprite[] buildersprite;
    /// <summary>
    /// Portraits for the log. Only index 0 is used until a builder entry exists in the game
    /// dictionary; after that, notify picks one at random.
    /// </summary>
    public Sprite[] npcsprite;
    public UI2DSprite npcImage;

    /// <summary>
    /// OutsideScene's starting local position, captured in Awake. OnTapClick starts every slide
    /// target from it.
    /// </summary>
    Vector3 readyPos;
    /// <summary>
    /// The running repeating income timers, kept so that setIncome can stop the old one before
    /// starting a replacement and no two run at once.
    /// </summary>
    private Timer builderTimer, thievesTimer;

    /// <summary>
    /// Created in Awake. It supplies the timer delays, the Craftables and TradeGoods tables and the
    /// changed flag that OnBackHome reads.
    /// </summary>
    public Room room;

    void Awake()
    {
        room = new Room();

        // Debug mode divides every delay by 50; for example, a delay of 30 becomes 0.6. This has
        // to happen before the stoke cooldown is copied to lightBtn below.
        if (GameManager.Instance.debugMode)
        {
            room._FIRE_COOL_DELAY /= 50;
            room._ROOM_WARM_DELAY /= 50;
            room._BUILDER_STATE_DELAY /= 50;
            room._STOKE_COOLDOWN /= 50;
            room._NEED_WOOD_DELAY /= 50;
        }


        // Registered here, in Awake, so any Start that reads gameScene already finds this
        // instance.
        GameManager.Instance.gameScene = this;

        lightBtn.cooltime = room._STOKE_COOLDOWN;

        // Every tab and action button starts hidden. Start and the unlock methods switch on only
        // what the saved state allows.
        outsideTap.SetActive(false);
        pathTap.SetActive(false);
        shipTap.SetActive(false);

        buildBtn.SetActive(false);
        craftBtn.SetActive(false);

        // Switching OutsideScene on and straight off lets its components run their first
        // activation callbacks while the scene stays hidden.
        OutsideScene.SetActive(true);
        OutsideScene.SetActive(false);
        PathScene.SetActive(false);
        ShipScene.SetActive(false);

        buyBtn.SetActive(false);

        // Read in Awake, before any tween moves OutsideScene, so the position is the untouched
        // starting one.
        readyPos = this.OutsideScene.transform.localPosition;

    }
	// Use this for initialization
    void Start()
    {
        // Sends a "room" event to the native layer through ToMobileNative.
        GameManager.Instance.ToMobileNative("flurry", "room");

        // gotoHome saved each button's fill amount. A value below 1 means a cooldown was
        // unfinished, so coolDown resumes it from that fraction instead of starting full.
        if (GameManager.Instance.light_progress < 1f)
        {
            lightBtn.coolDown(GameManager.Instance.light_progress);
        }



        if (GameManager.Instance.wood_progress < 1f)
        {
            outsideCode.GatherBtn.coolDown(GameManager.Instance.wood_progress);
        }

        if (GameManager.Instance.trap_progress < 1f)
        {
            outsideCode.TrapBtn.coolDown(GameManager.Instance.trap_progress);
        }


        // The room tab is focused by default; the path and ship branches below move the focus when
        // a saved module is restored.
        roomTap.GetComponent<SpongeBtn>().SetFocus(true);


        // makeCooldown asks for the departure button's cooldown to restart from zero. In the room
        // module, PathScene is switched on only around the coolDown(0) call and hidden again, so
        // the room view stays in front.
        if (GameManager.Instance.activeModule == ActiveModule.Room)
        {
            if (GameManager.Instance.makeCooldown == true)
            {
                PathScene.SetActive(true);
                GameManager.Instance.makeCooldown = false;
                PathScene.GetComponent<PathTap>().EmbarkBtn.coolDown(0);
                PathScene.SetActive(false);
            }
        }
        else if (GameManager.Instance.activeModule == ActiveModule.Path)
        {

            roomTap.GetComponent<SpongeBtn>().SetFocus(false);

            PathScene.SetActive(true);

            pathTap.SetActive(true);
            tapLock[1].SetActive(false);

            pathTap.GetComponent<SpongeBtn>().SetFocus(true);

            HOTween.To(PathScene.transform, .5f,
                       new TweenParms()
                            .Prop("localPosition", new Vector3(0, 0, PathScene.transform.localPosition.z))
                            .OnComplete(OnShowPath));
            

            if (GameManager.Instance.makeCooldown == true)
            {
                GameManager.Instance.makeCooldown = false;
                PathScene.GetComponent<PathTap>().EmbarkBtn.coolDown(0); 
            }
        }

        // A missing room entry means a new game. Level -1 is the dark start before the fire; the
        // temperature and fire indices start at 0 and cast to TempEnum and FireEnum below.
        if (!(GameManager.Instance.game.ContainsKey("room")))
        {
            GameManager.Instance.addGame("room", 1);
            GameManager.Instance.addGame("level", -1);
            GameManager.Instance.addGame("temperature", 0);
            GameManager.Instance.addGame("fire", 0);
            GameManager.Instance.addGame("population", 0);
        }

        // Loads the background music from Resources and hands it to Bg_sound.
        AudioClip clip = (AudioClip)Resources.Load("Sounds/bgm", typeof(AudioClip));
        GameManager.Instance.Bg_sound(clip);

        // Draws the inventory for the current activeModule first, then sets the fire button
        // caption and the visibility of the build, craft and buy buttons.
        ItemReposition();
        updateButton();
        refreshBuildButtons();

		// Starts the two self-scheduling loops. adjustTemp always queues itself again; coolFire
		// continues only through onFireChange.
		Invoke("coolFire", room._FIRE_COOL_DELAY);
        Invoke("adjustTemp", room._ROOM_WARM_DELAY);

        // The stranger sequence runs only on levels 0 to 2. Level -1 waits for onFireChange to set
        // level 0, and level 3 or higher is past the sequence.
        if ((GameManager.Instance.getGame("level") >= 0) && (GameManager.Instance.getGame("level") < 3))
        {
            Invoke("updateBuilderState", room._BUILDER_STATE_DELAY);
        }

        // The builder's and the thieves' incomes run on this scene, so each load starts them again.
        if (GameManager.Instance.getGame("level") > 3) setIncome("builder", 10, new Dictionary<string, float>() { { "wood", 2 } });
        // Any stored thieves value above zero restarts the thieves timer through startThieves.
        if (GameManager.Instance.getGame("thieves") > 0) startThieves();

        // On level 1, a wood store that getStore reports below zero is reset to 0, and
        // unlockForest is queued again after the wood delay.
        if ((GameManager.Instance.getGame("level") == 1) && (GameManager.Instance.getStore("wood") < 0))
        {
            GameManager.Instance.stores["wood"] = 0;
            Invoke("unlockForest", room._NEED_WOOD_DELAY);
        }


        // Having any wood entry at all unlocks the outside tab, even at zero.
        if (GameManager.Instance.stores.ContainsKey("wood"))
        {
            outsideTap.SetActive(true);
            tapLock[0].SetActive(false);
        }

        if (GameManager.Instance.getStore("compass") > 0)
        {
            pathTap.SetActive(true);
            tapLock[1].SetActive(false);
        }

        // A spaceShip entry unlocks the ship tab. The spaceShipnew entry makes sure the new-item
        // badge is attached only on the first load that sees the ship.
        if (GameManager.Instance.game.ContainsKey("spaceShip") == true)
        {
            shipTap.SetActive(true);
            tapLock[2].SetActive(false);

            if (GameManager.Instance.game.ContainsKey("spaceShipnew") == false)
            {
                GameManager.Instance.addGame("spaceShipnew", 1);
                addNewObject(shipTap, true);
            }
        }

        // Restores a session left on the ship, the same way as the path branch: the ship slides to
        // the origin and OnShowShip adopts the inventory panel. This runs after the unlock checks,
        // so shipTap is already visible.
        if (GameManager.Instance.activeModule == ActiveModule.Ship)
        {
            roomTap.GetComponent<SpongeBtn>().SetFocus(false);

            ShipScene.SetActive(true);
            shipTap.GetComponent<SpongeBtn>().SetFocus(true);

            HOTween.To(ShipScene.transform, .5f,
                       new TweenParms()
                            .Prop("localPosition", new Vector3(0, 0, ShipScene.transform.localPosition.z))
                            .OnComplete(OnShowShip));

            if (GameManager.Instance.makeCooldown == true)
            {
                GameManager.Instance.makeCooldown = false;
                ShipScene.GetComponent<ShipTap>().LiftOffBtn.coolDown(0);
            }
        }

        // The stored integers are cast to the TempEnum and FireEnum names, which serve as
        // localisation keys. For example, a fire value of 3 becomes that enum's member name and is
        // then passed to getString.
        notify(string.Format(GameManager.Instance.getString("the room is {0}"), GameManager.Instance.getString(((TempEnum)GameManager.Instance.getGame("temperature")).ToString())));
        notify(string.Format(GameManager.Instance.getString("the fire is {0}"), GameManager.Instance.getString(((FireEnum)GameManager.Instance.getGame("fire")).ToString())));
        setTitle();

    }

    /// <summary>
    /// Runs after every change to the fire value, from a click or from cooling. It reports the new
    /// state, may start the stranger sequence, and restarts the cooling countdown.
    /// </summary>
    private void onFireChange()
    {
        // Outside the room, room.changed is raised so that OnBackHome repeats the fire and room
        // lines on return.
        if (GameManager.Instance.activeModule != ActiveModule.Room)
            room.changed = true;

        notify(string.Format(GameManager.Instance.getString("the fire is {0}"), GameManager.Instance.getString(((FireEnum)GameManager.Instance.getGame("fire")).ToString())));

        // The first time the fire goes above 1 while the level is still -1, the level becomes 0
        // and updateBuilderState is queued. The level < 0 test keeps this from happening twice.
        if ((GameManager.Instance.getGame("fire") > 1) && (GameManager.Instance.getGame("level") < 0))
        { 
            GameManager.Instance.setGame("level", 0);
            notify(GameManager.Instance.getString("the light from the fire spills from the windows, out into the dark"));
            Invoke("updateBuilderState", room._BUILDER_STATE_DELAY);
        }

        // Cancelling before re-invoking leaves only one pending coolFire, and each change pushes
        // cooling back to a full delay. For example, stoking every few seconds keeps the fire from
        // dropping at all.
        CancelInvoke("coolFire");
        Invoke("coolFire", room._FIRE_COOL_DELAY);
        updateButton();
        setTitle();
    }

    /// <summary>
    /// Starts or replaces a repeating income. "builder" passes _stores to addStoreM on each tick;
    /// "thieves" passes them to addStolen. A delay of 0 or less only stops the existing timer, and
    /// any other source is ignored.
    /// </summary>
    public void setIncome(string source, float delay, Dictionary<string, float> _stores = null)
    {
        switch (source)
        {
            case "builder":
                // The builder entry is increased on every call, including restarts from Start.
                // notify checks that entry to choose a random portrait.
                GameManager.Instance.addGame("builder", 1);
                // Stopping the previous timer first means a second call replaces the income
                // instead of doubling it.
                if (builderTimer != null) 
                { 
                    builderTimer.Stop();
                }
                if (delay > 0f)
                {
                    // The second Timer argument is true here, while the one-shot reposition in
                    // updatebuildPopUp passes false. The callback gets the dictionary captured
                    // from this call.
                    builderTimer = new Timer(delay, true, () =>
                    {
                        GameManager.Instance.addStoreM(_stores);
                    });
                    StartCoroutine(builderTimer.Start());
                }
                break;
            
            case "thieves":
                if (thievesTimer != null)
                {
                    thievesTimer.Stop();
                }
                if (delay > 0f)
                {
                    thievesTimer = new Timer(delay, true, () =>
                    {
                        GameManager.Instance.addStolen(_stores);
                    });
                    StartCoroutine(thievesTimer.Start());
                }
                break;
        }
    }
    
    /// <summary>
    /// Sets the fire button caption and its name flag from the fire value: 0 means "light fire",
    /// anything higher means "stoke fire". OnFireClick reads the name flag, so this must run after
    /// each fire change.
    /// </summary>
    private void updateButton()
    {
        if (GameManager.Instance.getGame("fire") == 0)
        {
            if (lightBtn.gameObject.name == "lightBtn")
            {
            } 
            lightBtn.GetComponentInChildren<LocalText>().changeText("light fire");
            lightBtn.gameObject.name = "lightBtn";
        }
        else
        {
            if (lightBtn.gameObject.name == "stokeBtn")
            {
            }
            lightBtn.GetComponentInChildren<LocalText>().changeText("stoke fire");
            lightBtn.gameObject.name = "stokeBtn";
        }
    }

    /// <summary>
    /// Stranger progression on the level value. Level 0 brings the stranger and becomes 1. Levels 1
    /// and 2 advance by one only while the temperature is at least 3. Reaching 3 stops the loop;
    /// OnBackHome later turns 3 into 4.
    /// </summary>
    private void updateBuilderState()
    {

        // state is a local copy. Every change is written back with setGame so that saves and other
        // readers see it.
        int state = GameManager.Instance.getGame("level");

        if (state == 0)
        {
            notify(GameManager.Instance.getString("a ragged stranger stumbles through the door and collapses in the corner"));
            state = 1;
            GameManager.Instance.setGame("level", 1);

            // The stranger's arrival also queues unlockForest, which opens the outside tab and
            // adds wood.
            Invoke("unlockForest", room._NEED_WOOD_DELAY);
        }
        else if (((state < 3) && (GameManager.Instance.getGame("temperature") >= 3)))
        {
            string msg = string.Empty;
            switch (state)
            {
                case 1:
                    msg = "the stranger shivers, and mumbles quietly. her words are unintelligible.";
                    break;
                case 2:
                    msg = "the stranger in the corner stops shivering. her breathing calms.";
                    break;
            }
            notify(GameManager.Instance.getString(msg));


            if (state < 3)
            {
                state++;
                GameManager.Instance.setGame("level", state);
            }
        }

        // Re-queues itself while the level is below 3, which covers both the cold-room case and
        // the step just taken.
        if (state < 3)
        {
            Invoke("updateBuilderState", room._BUILDER_STATE_DELAY);
        }
    }

    /// <summary>
    /// Opens the forest. On the first call it also records "outside" and shows the achievement
    /// popup. Every call adds 4 wood, shows the outside tab with a new-item badge, and logs the two
    /// warnings.
    /// </summary>
    private void unlockForest()
    {
        if (GameManager.Instance.game.ContainsKey("outside") == false)
        {
            GameManager.Instance.addGame("outside", 1);

            GameManager.Instance.ToMobileNative("achieve", "2");
            GameManager.Instance.showAchievmentPopup("people are comming to the village.");
        }
        GameManager.Instance.addStore("wood", 4);
        outsideTap.SetActive(true);
        tapLock[0].SetActive(false);

        addNewObject(outsideTap, true);

        notify(GameManager.Instance.getString("the wind howls outside"));
        notify(GameManager.Instance.getString("the wood is running out"));
    }



    /// <summary>
    /// Reads game["fire"] with the indexer, so the fire entry must already exist; Start creates it
    /// on a new game before calling this. Values 0 and 1 show the dark title, 2 and up the firelit
    /// one.
    /// </summary>
    private void setTitle()
    {
        RoomText.changeText((GameManager.Instance.game["fire"] < 2) ? "A Dark Room" : "A Firelit Room");
    }

    /// <summary>
    /// One cooling tick. It does nothing without a wood entry. The builder may first add one to the
    /// fire, and the fire then drops by one and onFireChange re-queues the next tick.
    /// </summary>
    private void coolFire()
    {

        if (GameManager.Instance.stores.ContainsKey("wood"))
        {
            float wood = GameManager.Instance.stores["wood"];

			// The builder stokes only after level 3, when the fire is 2 or lower and more than 30
			// wood is stored. The stoke costs 1 wood and resets the light button's cooldown.
			if ((GameManager.Instance.getGame ("fire") <= 2) && (GameManager.Instance.getGame("level") > 3) && (wood > 30))
			{
				notify(GameManager.Instance.getString("builder stokes the fire"));
				GameManager.Instance.addStore("wood", -1);
				GameManager.Instance.addGame("fire", 1);
                lightBtn.coolDown(0);
			}

            // At fire 0 nothing is lowered and onFireChange is not called, so no new coolFire is
            // queued until the player lights the fire.
            if (GameManager.Instance.getGame("fire") > 0)
            {
                GameManager.Instance.addGame("fire", -1);
                onFireChange();
            }
        }
    }

    /// <summary>
    /// Moves the temperature at most one step toward the fire value per tick, within 0 to 4.
    /// Example: temperature 4 and fire 1 becomes 3. The rising branch then sees 3 &lt; 1 as false,
    /// so it cannot undo the step. The method always re-queues itself.
    /// </summary>
    private void adjustTemp()
    {
        int oldTemp = GameManager.Instance.getGame("temperature");
        int fire = GameManager.Instance.getGame("fire");
        if ((GameManager.Instance.getGame("temperature") > 0) && (GameManager.Instance.getGame("temperature") > fire))
        {
            GameManager.Instance.game["temperature"] = GameManager.Instance.getGame("temperature") - 1;
            notify(string.Format(GameManager.Instance.getString("the room is {0}"), GameManager.Instance.getString(((TempEnum)GameManager.Instance.getGame("temperature")).ToString())));
        }

        if ((GameManager.Instance.getGame("temperature") < 4) && (GameManager.Instance.getGame("temperature") < fire))
        {
            GameManager.Instance.game["temperature"] = GameManager.Instance.getGame("temperature") + 1;
            notify(string.Format(GameManager.Instance.getString("the room is {0}"), GameManager.Instance.getString(((TempEnum)GameManager.Instance.getGame("temperature")).ToString())));
        }

        // A real change raises room.changed and broadcasts changeRoomMode to every object through
        // Utils.BroadcastAll.
        if (GameManager.Instance.getGame("temperature") != oldTemp)
        {
            room.changed = true;
            Utils.BroadcastAll("changeRoomMode");
        }

        Invoke("adjustTemp", room._ROOM_WARM_DELAY);
    }

    /// <summary>
    /// Shows the inventory tables that suit the active module and then fills them. Room and outside
    /// show village and stores, the path shows perks and weapons, and the ship shows stores and
    /// weapons.
    /// </summary>
    public void ItemReposition()
    {
        switch (GameManager.Instance.activeModule)
        {
            case ActiveModule.Room:
            case ActiveModule.Outside:
                // Containers are switched on before updateStoresView is called, because it skips
                // any table whose container is not activeInHierarchy.
                villageTable.transform.parent.parent.parent.gameObject.SetActive(true);
                storesTable.transform.parent.parent.parent.gameObject.SetActive(true);
                perksTable.transform.parent.parent.parent.gameObject.SetActive(false);
                weaponsTable.transform.parent.parent.parent.gameObject.SetActive(false);
                updateStoresView("village");
                updateStoresView("stores");
                break;
            case ActiveModule.Path:
                villageTable.transform.parent.parent.parent.gameObject.SetActive(false);
                storesTable.transform.parent.parent.parent.gameObject.SetActive(false);
                perksTable.transform.parent.parent.parent.gameObject.SetActive(true);
                weaponsTable.transform.parent.parent.parent.gameObject.SetActive(true);
                updateStoresView("perks");
                updateStoresView("weapons");
                break;
            case ActiveModule.Ship:
                villageTable.transform.parent.parent.parent.gameObject.SetActive(false);
                perksTable.transform.parent.parent.parent.gameObject.SetActive(false);
                weaponsTable.transform.parent.parent.parent.gameObject.SetActive(true);
                storesTable.transform.parent.parent.parent.gameObject.SetActive(true);
                updateStoresView("stores");
                updateStoresView("weapons");
                break;
        }


        // Lays out the outer inventory table after the inner tables have grown or shrunk.
        ItemsTable.Reposition();
    }

    /// <summary>
    /// Creates or updates one inventory table by name: "village", "stores", "weapons" or "perks".
    /// Rows are found by child name equal to the dictionary key. A missing row is made from the
    /// invenitem prefab; an existing row only has its number updated, and rows are never removed
    /// here.
    /// </summary>
    public void updateStoresView(string itemTable)
    {

        GameObject visibleTable;
        UITable table;
        switch (itemTable)
        {
            #region village
            case "village":
                visibleTable = villageTable.transform.parent.parent.parent.gameObject;
                if (visibleTable.activeInHierarchy)
                {
                    table = villageTable;

                    table.transform.parent.parent.gameObject.SetActive(true);
                    // With at least one hut, the block is titled village and shows "pop
                    // current/max". Without one it is titled forest and the population label is
                    // blank.
                    if (GameManager.Instance.getBuilding("hut") > 0)
                    {
                        table.transform.parent.parent.Find("Title/text").GetComponent<LocalText>().changeText("village");
                        table.transform.parent.parent.Find("Title/pop").GetComponent<UILabel>().text = GameManager.Instance.getString("pop") + " " + GameManager.Instance.getGame("population") + "/" + OutsideTap.getMaxPopulation();
                    }
                    else
                    {
                        table.transform.parent.parent.Find("Title/text").GetComponent<LocalText>().changeText("forest");
                        table.transform.parent.parent.Find("Title/pop").GetComponent<UILabel>().text = string.Empty;
                    }



                    foreach (KeyValuePair<string, int> variant in GameManager.Instance.buildings)
                    {

                        // The population is capped at OutsideTap.getMaxPopulation(). For example,
                        // 12 people with room for 10 becomes 10 before any row is drawn.
                        if (GameManager.Instance.getGame("population") > OutsideTap.getMaxPopulation())
                        {
                            GameManager.Instance.setGame("population", OutsideTap.getMaxPopulation());
                        }

                        GameObject child = null;
                        IncreasingNum num;
                        string key = variant.Key;
                        if (table.transform.Find(variant.Key) == null)
                        {
                            child = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/invenitem"));
                            child.transform.parent = table.transform;
                            child.transform.localScale = Vector3.one;
                            child.transform.localPosition = Vector3.zero;

                            child.name = variant.Key;
                            child.transform.Find("Title").GetComponent<LocalText>().changeText(variant.Key);
                            num = child.transform.Find("Num").GetComponent<IncreasingNum>();
                            // SetInitNum is used for a new row and SetNum for an existing one, so
                            // only updates go through the IncreasingNum component's
                            // changing-number path.
                            num.SetInitNum(variant.Value);

                        }
                        else
                        {
                            child = table.transform.Find(variant.Key).gameObject;
                            num = child.transform.Find("Num").GetComponent<IncreasingNum>();
                            num.SetNum(variant.Value);

                        }

                        // The trap row shows baited traps when bait exists: baited is the smaller
                        // of traps and bait. With 3 traps and 5 bait, the row reads "baited trap"
                        // with 3; with no bait it goes back to the plain key and the building
                        // count set above.
                        if (key == "trap")
                        {
                            float trap = GameManager.Instance.getBuilding("trap");
                            float bait = 0;
                            if (GameManager.Instance.stores.ContainsKey("bait"))
                            {
                                bait = GameManager.Instance.stores["bait"];
                            }

                            float baited = bait > trap ? trap : bait;
                            if (baited > 0)
                            {
                                child.transform.Find("Title").GetComponent<LocalText>().changeText("baited trap");
                                num.SetInitNum((int)baited);
                            }
                            else child.transform.Find("Title").GetComponent<LocalText>().changeText(key);
                        }


                    }
                    table.Reposition();
                }
                break;
            #endregion
            #region stores
            case "stores":
                visibleTable = storesTable.transform.parent.parent.parent.gameObject;
                if (visibleTable.activeInHierarchy)
                {
                    table = storesTable;

                    table.transform.parent.parent.gameObject.SetActive(true);

                    foreach (KeyValuePair<string, float> variant in GameManager.Instance.stores)
                    {

                        // Growth check: with no thieves entry yet and a world entry present, any
                        // single store above 5000 starts the thieves through startThieves.
                        if ((GameManager.Instance.game.ContainsKey("thieves") == false) && (variant.Value > 5000) && (GameManager.Instance.game.ContainsKey("world") == true))
                        {
                            startThieves();
                        }

                        if (table.transform.Find(variant.Key) == null)
                        {
                            // The item type is looked up in Craftables, then TradeGoods, then the
                            // static MiscItems, and the first match wins. An unknown key keeps a
                            // null type and is shown.
                            string show_type = null;
                            if (room.Craftables.ContainsKey(variant.Key))
                            {
                                show_type = room.Craftables[variant.Key].type;
                            }
                            else if (room.TradeGoods.ContainsKey(variant.Key))
                            {
                                show_type = room.TradeGoods[variant.Key].type;
                            }
                            else if (Room.MiscItems.ContainsKey(variant.Key))
                            {
                                show_type = Room.MiscItems[variant.Key].type;
                            }

                            // Upgrades and weapons stay out of the stores list; weapons go to the
                            // weapons table instead. The filter applies only when a row is
                            // created.
                            if (show_type == "upgrade" || show_type == "weapon")
                            {
                                continue; 
                            }

                            GameObject child = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/invenitem"));
                            child.transform.parent = table.transform;
                            child.transform.localScale = Vector3.one;
                            child.transform.localPosition = Vector3.zero;

                            child.name = variant.Key;
                            child.transform.Find("Title").GetComponent<LocalText>().changeText(variant.Key);
                            IncreasingNum num = child.transform.Find("Num").GetComponent<IncreasingNum>();
                            // The float store value is cut to an int for display, so 2.7 shows as
                            // 2.
                            num.SetInitNum((int)variant.Value);
                        }
                        else
                        {
                            GameObject child = table.transform.Find(variant.Key).gameObject;
                            IncreasingNum num = child.transform.Find("Num").GetComponent<IncreasingNum>();
                            num.SetNum((int)variant.Value);
                        }
                    }
                    table.Reposition();
                }
                break;
            #endregion
            #region weapons
            case "weapons":
                visibleTable = weaponsTable.transform.parent.parent.parent.gameObject;
                if (visibleTable.activeInHierarchy)
                {
                    table = weaponsTable;

                    table.transform.parent.parent.gameObject.SetActive(true);

                    foreach (KeyValuePair<string, float> variant in GameManager.Instance.stores)
                    {

                        if (table.transform.Find(variant.Key) == null)
                        {
                            string show_type = null;
                            if (room.Craftables.ContainsKey(variant.Key))
                            {
                                show_type = room.Craftables[variant.Key].type;
                            }
                            else if (room.TradeGoods.ContainsKey(variant.Key))
                            {
                                show_type = room.TradeGoods[variant.Key].type;
                            }
                            else if (Room.MiscItems.ContainsKey(variant.Key))
                            {
                                show_type = Room.MiscItems[variant.Key].type;
                            }
                            // Only items whose type resolves to weapon get a row in this table.
                            if (show_type != "weapon") { continue; }
                            GameObject child = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/invenitem"));
                            child.transform.parent = table.transform;
                            child.transform.localScale = Vector3.one;
                            child.transform.localPosition = Vector3.zero;

                            child.name = variant.Key;
                            child.transform.Find("Title").GetComponent<LocalText>().changeText(variant.Key);
                            IncreasingNum num = child.transform.Find("Num").GetComponent<IncreasingNum>();
                            num.SetInitNum((int)variant.Value);
                        }
                        else
                        {
                            GameObject child = table.transform.Find(variant.Key).gameObject;
                            IncreasingNum num = child.transform.Find("Num").GetComponent<IncreasingNum>();
                            num.SetNum((int)variant.Value);
                        }
                    }
                    table.Reposition();
                }
                break;
            #endregion
            #region perks
            case "perks":
                visibleTable = perksTable.transform.parent.parent.parent.gameObject;
                if (visibleTable.activeInHierarchy)
                {
                    table = perksTable;

                    table.transform.parent.parent.gameObject.SetActive(true);

                    // Perks are shown by name only; the number label is blanked and never updated.
                    foreach (KeyValuePair<string, int> variant in GameManager.Instance.perks)
                    {

                        if (table.transform.Find(variant.Key) == null)
                        {
                            GameObject child = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/invenitem"));
                            child.transform.parent = table.transform;
                            child.transform.localScale = Vector3.one;
                            child.transform.localPosition = Vector3.zero;

                            child.name = variant.Key;
                            child.transform.Find("Title").GetComponent<LocalText>().changeText(variant.Key);
                            child.transform.Find("Num").GetComponent<UILabel>().text = string.Empty;
                        }
                    }
                    table.Reposition();
                }
                break;
            #endregion
        }

    }


    /// <summary>
    /// Weapons, upgrades and tools need a workshop before craftUnlocked accepts them.
    /// </summary>
    bool needsWorkshop(string type)
    {
        return type == "weapon" || type == "upgrade" || type == "tool";
    }

    /// <summary>
    /// Nothing can be bought without a trading post. With one, the compass is always offered, and
    /// any other trade good is offered only once its name already exists in stores.
    /// </summary>
    bool buyUnlocked(string thing)
    {
        if (GameManager.Instance.getBuilding("trading post") > 0)
        {
            if ((thing == "compass") || (GameManager.Instance.stores.ContainsKey(thing)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Decides whether a craftable is offered. The checks, in order: the level must be at least 4;
    /// a workshop is needed for workshop types; the thing is accepted at once if a building of that
    /// name already exists; otherwise at least half of any wood cost must be stored and every cost
    /// resource must exist in stores.
    /// </summary>
    bool craftUnlocked(string thing)
    {
        if (GameManager.Instance.getGame("level") < 4)
        {
            return false;
        }

        var craftable = room.Craftables[thing];
        if (needsWorkshop(craftable.type) && GameManager.Instance.getBuilding("workshop") == 0)
        {
            return false;
        }

        var cost = craftable.cost();
        if (GameManager.Instance.getBuilding(thing) > 0)
        {
            return true;
        }

        // Example: a wood cost of 100 with 40 wood stored fails, since 40 < 50; with 50 stored the
        // check passes.
        if (cost.ContainsKey("wood") && GameManager.Instance.getStore("wood") < (cost["wood"] * .5f))
        {
            return false;
        }

        foreach (var resource in cost.Keys)
        {
            if (!GameManager.Instance.stores.ContainsKey(resource))
            {
                return false;
            }
        }

        // Passing also logs availableMsg for things not yet in buildings. refreshBuildButtons and
        // updatebuildPopUp call this often, so the message can repeat while the thing stays
        // unbuilt.
        if (!(GameManager.Instance.buildings.ContainsKey(thing)) && (craftable.availableMsg != null))
        {
            GameManager.Instance.gameScene.notify(GameManager.Instance.getString(craftable.availableMsg));
        }

        return true;

    }

    private delegate void eventDelegate(string s);

    /// <summary>
    /// Appends one line to the scrolling log and scrolls it into view. Older lines finish typing
    /// and turn white, and the new line is yellow.
    /// </summary>
    public void notify(string _text)
    {
        if (GameManager.Instance.game.ContainsKey("builder"))
        {
            npcImage.sprite2D = npcsprite[UnityEngine.Random.Range(0, npcsprite.Length)];
        }
        else
        {
            npcImage.sprite2D = npcsprite[0];
        }

        

        Vector3 pos = QuestTable.transform.localPosition;

        // Past 20 children the oldest line is removed. DestroyImmediate takes it out at once, so
        // the childCount and bounds used next already exclude it.
        if (QuestTable.transform.childCount > 20)
        {
            DestroyImmediate(QuestTable.transform.GetChild(0).gameObject);
            pos.y = 180f - NGUIMath.CalculateRelativeWidgetBounds(QuestTable.transform).size.y;
            QuestTable.transform.localPosition = pos;
        }

        // Each older line has its typewriter finished and is turned white, so only the newest line
        // is animating and highlighted.
        for (int i = 0; i < QuestTable.transform.childCount; i++)
        {
            QuestTable.transform.GetChild(i).GetComponent<TypewriterEffect>().Finish();
            QuestTable.transform.GetChild(i).GetComponent<UILabel>().color = Color.white;
        }

        GameObject child = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Log"));
        UILabel label = child.GetComponent<UILabel>();
        label.text = _text;
        label.color = Color.yellow;


        // The line is named from the child count before it is added; the first line becomes Log_0.
        child.name = "Log_" + QuestTable.transform.childCount;
        child.transform.parent = QuestTable.transform;
        child.transform.localScale = Vector3.one;
        child.transform.localPosition = Vector3.zero;

        // After Reposition, the table is put back at its old position, and the parent scroll panel
        // is reset to y 0 with no clip offset.
        QuestTable.Reposition();
        QuestTable.transform.localPosition = pos;

        Vector3 wpos = QuestTable.transform.parent.localPosition;
        wpos.y = 0;

        QuestTable.transform.parent.GetComponent<UIPanel>().clipOffset = Vector2.zero;
        QuestTable.transform.parent.localPosition = wpos;

        pos.y = 180f - NGUIMath.CalculateRelativeWidgetBounds(QuestTable.transform).size.y;
        HOTween.To(QuestTable.gameObject.transform, .5f, new TweenParms().Prop("localPosition", pos));

    }

    /// <summary>
    /// Lights or stokes the fire depending on the button's name flag. With wood stored, lighting
    /// costs 5 and sets the fire to 3, and stoking costs 1 and adds one up to 4. With no wood entry
    /// at all, both act for free.
    /// </summary>
    void OnFireClick(GameObject obj)
    {
        if (GameManager.Instance.stores.ContainsKey("wood"))
        {
            float wood = GameManager.Instance.stores["wood"];
            if (lightBtn.gameObject.name == "lightBtn")
            {
                // Example: 7 wood lights the fire and leaves 2; 4 wood fails, logs the message,
                // clears the button cooldown so the player can try again, and plays the wrong
                // sound.
                if (wood < 5)
                {
                    notify(GameManager.Instance.getString("not enough wood to get the fire going"));
                    lightBtn.clearCooldown();
                    notenoughMaterial();
                    return;
                }

                if (wood > 4)
                {
                    GameManager.Instance.addStore("wood", -5);
                }
                GameManager.Instance.setGame("fire", 3);

                onFireChange();
            }
            else
            {
                // Stoking with exactly 0 wood fails the same way; the cap below keeps the fire at
                // no more than 4.
                if (wood == 0)
                {
                    notify(GameManager.Instance.getString("the wood has run out"));
                    lightBtn.clearCooldown();
                    notenoughMaterial();
                    return;
                }
                if (wood > 0)
                {
                    GameManager.Instance.addStore("wood", -1);
                }

                if (GameManager.Instance.getGame("fire") < 4)
                {
                    GameManager.Instance.addGame("fire", 1);
                }
                onFireChange();
            }
        }
        else
        {
            if (lightBtn.gameObject.name == "lightBtn")
            {
                GameManager.Instance.game["fire"] = 3;
                onFireChange();
            }
            else
            {
                if (GameManager.Instance.game["fire"] < 4)
                {
                    GameManager.Instance.addGame("fire", 1);
                }
                onFireChange();
            }
        }
        // The fire sound plays only on success, because each failing path returns first.
        AudioClip clip = (AudioClip)Resources.Load("Sounds/fire", typeof(AudioClip));
        GameManager.Instance.Effect_sound(clip);  
    }

    void notenoughMaterial()
    {
        AudioClip clip = (AudioClip)Resources.Load("Sounds/wrong", typeof(AudioClip));
        GameManager.Instance.Effect_sound(clip);
    }

    /// <summary>
    /// Tween callback once the outside view is in place. On the first visit it logs the forest
    /// line. It then moves the inventory panel under OutsideScene, switches the module to Outside,
    /// redraws, and hides the other scenes.
    /// </summary>
    private void OnShowOutside()
    {

        if (!(GameManager.Instance.game.ContainsKey("seenForest")))
        {
            notify(GameManager.Instance.getString("the sky is grey and the wind blows relentlessly"));

            GameManager.Instance.addGame("seenForest", 1);
        }
        


        // The local position is saved and restored around the re-parenting, so the panel keeps the
        // same offset inside its new parent.
        Vector3 pos = this.ItemsTable.transform.parent.parent.localPosition;
        // Depth 3 keeps the panel and its village and stores panels above the outside scene;
        // OnBackHome puts them back to -1 in the room.
        ItemsTable.transform.parent.parent.GetComponent<UIPanel>().depth = 3;

        villageTable.transform.parent.GetComponent<UIPanel>().depth = 3;
        storesTable.transform.parent.GetComponent<UIPanel>().depth = 3;

        this.ItemsTable.transform.parent.parent.parent = OutsideScene.transform;
        this.ItemsTable.transform.parent.parent.localPosition = pos;


        // The module is set before ItemReposition, which picks the tables from it.
        GameManager.Instance.activeModule = ActiveModule.Outside;

        ItemReposition();

        if (PathScene.activeInHierarchy == true) { PathScene.SetActive(false); }
        if (ShipScene.activeInHierarchy == true) { ShipScene.SetActive(false); }

    }

    /// <summary>
    /// Same steps as OnShowOutside for the path view. Only the outer panel depth is raised here.
    /// </summary>
    private void OnShowPath()
    {
        Vector3 pos = this.ItemsTable.transform.parent.parent.localPosition;

        ItemsTable.transform.parent.parent.GetComponent<UIPanel>().depth = 3;

        this.ItemsTable.transform.parent.parent.parent = PathScene.transform;
        this.ItemsTable.transform.parent.parent.localPosition = pos;


        GameManager.Instance.activeModule = ActiveModule.Path;
        
        ItemReposition();
        
        if (OutsideScene.activeInHierarchy == true) { OutsideScene.SetActive(false); }
        if (ShipScene.activeInHierarchy == true) { ShipScene.SetActive(false); }
    }

    /// <summary>
    /// Same steps for the ship view.
    /// </summary>
    private void OnShowShip()
    {
        Vector3 pos = this.ItemsTable.transform.parent.parent.localPosition;

        ItemsTable.transform.parent.parent.GetComponent<UIPanel>().depth = 3;

        this.ItemsTable.transform.parent.parent.parent = ShipScene.transform;
        this.ItemsTable.transform.parent.parent.localPosition = pos;


        GameManager.Instance.activeModule = ActiveModule.Ship;

        ItemReposition();

        if (OutsideScene.activeInHierarchy == true) { OutsideScene.SetActive(false); }
        if (PathScene.activeInHierarchy == true) { PathScene.SetActive(false); }
    }

    /// <summary>
    /// Slides the popup that contains g up to y 1350. When the slide ends, its rows are destroyed
    /// and its scroll panel is reset to y 0 with no clip offset, so the next opening starts empty
    /// and at the top.
    /// </summary>
    void closeBuilderView(GameObject g)
    {
        Vector3 pos = g.transform.parent.parent.localPosition;
        pos.y = 1350;
        HOTween.To(g.transform.parent.parent, .5f,
                    new TweenParms()
                        .Prop("localPosition", pos)
                        .OnComplete(() =>
                        {
                            Utils.DestroyAllChild(builderTable.transform);
                            UIPanel pl = builderTable.transform.parent.GetComponent<UIPanel>();
                            Vector3 parentpos = pl.transform.localPosition;
                            parentpos.y = 0;
                            pl.transform.localPosition = parentpos;

                            pl.clipOffset = Vector2.zero;
                        }));
    }
    /// <summary>
    /// Stops the music, loads the Title scene and stores the three cooldown fill amounts, which
    /// Start on a later visit passes to coolDown.
    /// </summary>
    void gotoHome(GameObject g)
    {
        GameManager.Instance.BgAudio.Stop(); 
        Application.LoadLevel("Title");

        GameManager.Instance.light_progress = lightBtn.progress.fillAmount;
        GameManager.Instance.wood_progress = outsideCode.GatherBtn.progress.fillAmount;
        GameManager.Instance.trap_progress = outsideCode.TrapBtn.progress.fillAmount;
    }

    /// <summary>
    /// Creates the shop popup under the main camera at z -20, with unit scale.
    /// </summary>
    void gotoShop(GameObject g)
    {
        GameObject shopView = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Shop_Popup"));
        shopView.name = "Shop_Popup";
        shopView.transform.parent = Camera.main.transform;
        shopView.transform.localPosition = new Vector3(0, 0, -20);
        shopView.transform.localScale = new Vector3(1, 1, 1);
    }

    /// <summary>
    /// Hides the three action buttons, then shows each one if at least one of its candidates is
    /// unlocked. Each loop stops at the first hit. Buildings feed build, every other craftable
    /// feeds craft, and trade goods feed buy.
    /// </summary>
    public void refreshBuildButtons()
    {
        buildBtn.SetActive(false);
        craftBtn.SetActive(false);
        buyBtn.SetActive(false);

        foreach (var thing in room.Craftables.Keys)
        {
            ItemCraftable craft = room.Craftables[thing];
            if (craft.type != "building") { continue; }

            if (craftUnlocked(thing))
            {
                buildBtn.SetActive(true);
                break;
            }
        }

        foreach (var thing in room.Craftables.Keys)
        {
            ItemCraftable craft = room.Craftables[thing];
            if (craft.type == "building") { continue; }

            if (craftUnlocked(thing))
            {
                craftBtn.SetActive(true);
                break;
            }
        }


        foreach (var thing in room.TradeGoods.Keys)
        {
            if (buyUnlocked(thing))
            {
                buyBtn.SetActive(true);
                break;
            }
        }


    }

    /// <summary>
    /// Public refresh entry that never opens the popup; it only updates it when it is already
    /// showing that name.
    /// </summary>
    public void updatebuildpopup(string name)
    {
        updatebuildPopUp(name, false);
    }
    /// <summary>
    /// Opens or refreshes the popup for "build", "craft" or "buy". With makeview the view drops
    /// from 1350 to 518, and a different title clears the rows and sets the title and icon. Without
    /// makeview, a popup showing another name is left alone.
    /// </summary>
    void updatebuildPopUp(string name, bool makeview = false)
    {        
        GameObject builderView = builderTable.transform.parent.parent.parent.gameObject;

        if (makeview)
        {
            Vector3 pos = builderView.transform.localPosition;
            pos.y = 1350;
            builderView.transform.localPosition = pos;
            pos.y = 518;
            HOTween.To(builderView.transform, .5f, new TweenParms().Prop("localPosition", pos));
            if (name != builderView.transform.Find("Title/text").GetComponent<LocalText>().english)
            {
                builderView.transform.Find("Title/text").GetComponent<LocalText>().changeText(name);
                Utils.DestroyAllChild(builderTable.transform);
                switch (name)
                {
                    case "build":
                        builderView.transform.Find("Title/icon").GetComponent<UI2DSprite>().sprite2D = buildersprite[0];
                        break;
                    case "craft":
                        builderView.transform.Find("Title/icon").GetComponent<UI2DSprite>().sprite2D = buildersprite[1];
                        break;
                    case "buy":
                        builderView.transform.Find("Title/icon").GetComponent<UI2DSprite>().sprite2D = buildersprite[2];
                        break;
                }
            }
        }
        else if (name != builderView.transform.Find("Title/text").GetComponent<LocalText>().english)
        {
            return;
        }

        // "build" and "craft" share one body, because the region directive is not a statement.
        // Inside the loop, the name decides which craftable types get rows.
        switch (name)
        {
            case "build":
                #region BUILD
            case "craft":
                foreach (var thing in room.Craftables.Keys)
                {
                    ItemCraftable craft = room.Craftables[thing];
                    bool isMaximize = false;
                    // isMaximize holds only for a positive maximum. For example, a maximum of 1
                    // with 1 already owned shows "Max" and disables the button; a maximum of 0
                    // means no limit.
                    int cur = (int)GameManager.Instance.num(thing, craft);
                    if (craft.maximum > 0)
                    {
                        isMaximize = cur >= craft.maximum;
                    }

                    NGUIBtn btn = null;
                    if (builderTable.transform.Find(thing) == null)
                    {
                        // New rows are made only for unlocked things. Locked ones get no row and
                        // no button change, because btn stays null.
                        if (craftUnlocked(thing))
                        {
                            if (name == "build" && craft.type != "building")
                            {
                                continue;
                            }
                            if (name == "craft" && craft.type == "building")
                            {
                                continue;
                            }

                            GameObject child = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/addItemBtn"));
                            child.transform.parent = builderTable.transform;
                            child.transform.localScale = Vector3.one;
                            child.transform.localPosition = Vector3.zero;

                            child.name = thing;
                            child.transform.Find("name").GetComponent<LocalText>().changeText(thing);

                            if (isMaximize)
                            {
                                child.transform.Find("name/num").GetComponent<UILabel>().text = "Max";
                            }
                            else
                            {
                                child.transform.Find("name/num").GetComponent<UILabel>().text = cur.ToString();
                            }

                            // The button's message names the handler on this object. build and buy
                            // then find the item as the button's grandparent, the row named after
                            // the thing.
                            btn = child.transform.Find("child/Btn").GetComponent<NGUIBtn>();
                            btn.target = this.gameObject;
                            btn.message = "build";
                            btn.transform.Find("text").GetComponent<LocalText>().changeText("build");
                            

                            // Each cost line is named after its resource. The update branch looks
                            // lines up by the path thing/child/DpTable/resource, so the cost keys
                            // must not change between calls.
                            UITable DpTable = child.transform.Find("child/DpTable").GetComponent<UITable>();
                            Dictionary<string, float> cost = craft.cost();
                            foreach (var item in cost)
                            {
                                GameObject Dpitem = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/good"));
                                Dpitem.name = item.Key;
                                Dpitem.transform.GetComponent<LocalText>().changeText(item.Key);
                                Dpitem.transform.Find("Num").GetComponent<UILabel>().text = item.Value.ToString();

                                Dpitem.transform.parent = DpTable.transform;
                                Dpitem.transform.localScale = Vector3.one;
                                Dpitem.transform.localPosition = Vector3.zero;
                            }

                            DpTable.Reposition();
                            child.transform.Find("child").GetComponent<UITable>().Reposition();
                            // The row's detail part is scaled down to zero height by the tween.
                            TweenScale.Begin(child.transform.Find("child").gameObject, 0.1f, new Vector3(1, 0, 1));
                        }
                    }
                    else
                    {
                        Dictionary<string, float> cost = craft.cost();
                        foreach (var item in cost)
                        {
                            GameObject child = builderTable.transform.Find(thing + "/child/DpTable/" + item.Key).gameObject;

                            child.transform.Find("Num").GetComponent<UILabel>().text = item.Value.ToString();

                        }

                        if (isMaximize)
                        {
                            builderTable.transform.Find(thing + "/name/num").GetComponent<UILabel>().text = "Max";
                        }
                        else
                        {
                            builderTable.transform.Find(thing + "/name/num").GetComponent<UILabel>().text = cur.ToString();
                        }

                        btn = builderTable.transform.Find(thing + "/child/Btn").GetComponent<NGUIBtn>();

                        // maxMsg is logged only while the button is still enabled. The button is
                        // then given setDisable(true), so the message belongs to the moment the
                        // maximum is reached.
                        if ((isMaximize) && (!btn.Disabled) && (craft.maxMsg != null))
                        {
                            notify(GameManager.Instance.getString(craft.maxMsg));
                        }

                    }

                    if (btn != null)
                    {
                        if (isMaximize)
                        {
                            btn.setDisable(true);
                        }
                        else
                        {
                            btn.setDisable(false);
                        }
                    }
                }
                break;
            #endregion
            #region Buy
            // The buy rows follow the same steps, using TradeGoods, buyUnlocked and the "buy"
            // handler.
            case "buy":
                foreach (var thing in room.TradeGoods.Keys)
                {
                    ItemCraftable buy = room.TradeGoods[thing];
                    bool isMaximize = false;
                    int cur = (int)GameManager.Instance.num(thing, buy);
                    if (buy.maximum > 0)
                    {
                        isMaximize = cur >= buy.maximum;
                    }

                    NGUIBtn btn = null;
                    if (builderTable.transform.Find(thing) == null)
                    {
                        if (buyUnlocked(thing))
                        {

                            GameObject child = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/addItemBtn"));
                            child.transform.parent = builderTable.transform;
                            child.transform.localScale = Vector3.one;
                            child.transform.localPosition = Vector3.zero;

                            child.name = thing;
                            child.transform.Find("name").GetComponent<LocalText>().changeText(thing);

                            if (isMaximize)
                            {
                                child.transform.Find("name/num").GetComponent<UILabel>().text = "Max";
                            }
                            else
                            {
                                child.transform.Find("name/num").GetComponent<UILabel>().text = cur.ToString();
                            }

                            btn = child.transform.Find("child/Btn").GetComponent<NGUIBtn>();
                            btn.target = this.gameObject;
                            btn.message = "buy";
                            btn.transform.Find("text").GetComponent<LocalText>().changeText("buy");


                            UITable DpTable = child.transform.Find("child/DpTable").GetComponent<UITable>();
                            Dictionary<string, float> cost = buy.cost();
                            foreach (var item in cost)
                            {
                                GameObject Dpitem = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/good"));
                                Dpitem.name = item.Key;
                                Dpitem.transform.GetComponent<LocalText>().changeText(item.Key);
                                Dpitem.transform.Find("Num").GetComponent<UILabel>().text = item.Value.ToString();

                                Dpitem.transform.parent = DpTable.transform;
                                Dpitem.transform.localScale = Vector3.one;
                                Dpitem.transform.localPosition = Vector3.zero;
                            }

                            DpTable.Reposition();
                            child.transform.Find("child").GetComponent<UITable>().Reposition();
                            TweenScale.Begin(child.transform.Find("child").gameObject, 0.1f, new Vector3(1, 0, 1));
                        }
                    }
                    else
                    {
                        Dictionary<string, float> cost = buy.cost();
                        foreach (var item in cost)
                        {
                            GameObject child = builderTable.transform.Find(thing + "/child/DpTable/" + item.Key).gameObject;

                            child.transform.Find("Num").GetComponent<UILabel>().text = item.Value.ToString();

                        }

                        if (isMaximize)
                        {
                            builderTable.transform.Find(thing + "/name/num").GetComponent<UILabel>().text = "Max";
                        }
                        else
                        {
                            builderTable.transform.Find(thing + "/name/num").GetComponent<UILabel>().text = cur.ToString();
                        }

                        btn = builderTable.transform.Find(thing + "/child/Btn").GetComponent<NGUIBtn>();

                        if ((isMaximize) && (!btn.Disabled) && (buy.maxMsg != null))
                        {
                            notify(GameManager.Instance.getString(buy.maxMsg));
                        }

                    }

                    if (btn != null)
                    {
                        if (isMaximize)
                        {
                            btn.setDisable(true);
                        }
                        else
                        {
                            btn.setDisable(false);
                        }
                    }
                }
                break;
                #endregion
        }

        // The popup table is re-laid out 0.2 seconds later through a one-shot Timer coroutine. The
        // action buttons are refreshed straight away, since a build may have unlocked or exhausted
        // something.
        StartCoroutine(Timer.Start(0.2f, false, () =>
        {
            builderTable.Reposition();
        }));
        refreshBuildButtons();
    }

    /// <summary>
    /// The three action buttons open the popup under their own name.
    /// </summary>
    void OnBtnClick(GameObject obj)
    {
        switch (obj.transform.name)
        {
            #region Buttons
            case "buildBtn":
                updatebuildPopUp("build", true);
                break;

            case "craftBtn":
                updatebuildPopUp("craft", true);
                break;

            case "buyBtn":
                updatebuildPopUp("buy", true);
                break;
            #endregion

        }

    }

    /// <summary>
    /// Switches the visible view by the tapped tab's name. The outgoing scene slides out and is
    /// switched off by its tween callback; the incoming one starts at x 720 and slides to 0.
    /// Tapping the tab that is already showing returns before anything else happens.
    /// </summary>
    void OnTapClick(GameObject obj)
    {

        Vector3 pos = readyPos;

        switch (obj.transform.name)
        {
            #region Tap
            // Going home, every open scene slides back to readyPos and OnBackHome runs for each,
            // receiving the scene as its argument.
            case "roomTap":
                if (this.OutsideScene.activeInHierarchy)
                {
                    HOTween.To(OutsideScene.transform, .5f,
                                new TweenParms()
                                     .Prop("localPosition", pos)
                                     .OnComplete(gameObject, "OnBackHome", OutsideScene, SendMessageOptions.DontRequireReceiver));
                }
                if (this.PathScene.activeInHierarchy)
                {
                    HOTween.To(PathScene.transform, .5f,
                                new TweenParms()
                                     .Prop("localPosition", pos)
                                     .OnComplete(gameObject, "OnBackHome", PathScene, SendMessageOptions.DontRequireReceiver));
                }
                if (ShipScene.activeInHierarchy)
                {
                    HOTween.To(ShipScene.transform, .5f,
                                new TweenParms()
                                     .Prop("localPosition", pos)
                                     .OnComplete(gameObject, "OnBackHome", ShipScene, SendMessageOptions.DontRequireReceiver));
                }
                break;
            case "outsideTap":
                if (OutsideScene.activeInHierarchy) { return; }
                // Tapping a tab removes its new-item badge.
                addNewObject(outsideTap, false);

                // The outgoing target is readyPos with x set to -720, so the old scene leaves to
                // the left while the new one arrives from the right.
                pos.x = -720f;
                if (PathScene.activeInHierarchy)
                {
                    HOTween.To(PathScene.transform, .5f,
                                new TweenParms()
                                     .Prop("localPosition", pos)
                                     .OnComplete(gameObject, "MakeInActive", PathScene, SendMessageOptions.DontRequireReceiver));
                }
                if (ShipScene.activeInHierarchy)
                {
                    HOTween.To(ShipScene.transform, .5f,
                                new TweenParms()
                                     .Prop("localPosition", pos)
                                     .OnComplete(gameObject, "MakeInActive", ShipScene, SendMessageOptions.DontRequireReceiver));
                }
                OutsideScene.SetActive(true);
                pos = OutsideScene.transform.localPosition;
                pos.x = 720;
                OutsideScene.transform.localPosition = pos;
                pos.x = 0;
                HOTween.To(OutsideScene.transform, .5f,
                            new TweenParms()
                                 .Prop("localPosition", pos)
                                 .OnComplete(OnShowOutside));
                break;
            case "pathTap":
                if (PathScene.activeInHierarchy) { return; }
                addNewObject(pathTap, false);

                pos.x = -720f;
                if (OutsideScene.activeInHierarchy)
                {
                    HOTween.To(OutsideScene.transform, .5f,
                                new TweenParms()
                                     .Prop("localPosition", pos)
                                     .OnComplete(gameObject, "MakeInActive", OutsideScene, SendMessageOptions.DontRequireReceiver));
                }
                if (ShipScene.activeInHierarchy)
                {
                    HOTween.To(ShipScene.transform, .5f,
                                new TweenParms()
                                     .Prop("localPosition", pos)
                                     .OnComplete(gameObject, "MakeInActive", ShipScene, SendMessageOptions.DontRequireReceiver));
                }
                PathScene.SetActive(true);
                pos = PathScene.transform.localPosition;
                pos.x = 720;
                PathScene.transform.localPosition = pos;
                pos.x = 0;
                HOTween.To(PathScene.transform, .5f,
                            new TweenParms()
                                 .Prop("localPosition", pos)
                                 .OnComplete(OnShowPath));
                break;
            case "shipTap":
                if (ShipScene.activeInHierarchy) { return; }
                addNewObject(shipTap, false);

                pos.x = -720f;
                if (OutsideScene.activeInHierarchy)
                {
                    HOTween.To(OutsideScene.transform, .5f,
                                new TweenParms()
                                     .Prop("localPosition", pos)
                                     .OnComplete(gameObject, "MakeInActive", OutsideScene, SendMessageOptions.DontRequireReceiver));
                }
                if (PathScene.activeInHierarchy)
                {
                    HOTween.To(PathScene.transform, .5f,
                                new TweenParms()
                                     .Prop("localPosition", pos)
                                     .OnComplete(gameObject, "MakeInActive", PathScene, SendMessageOptions.DontRequireReceiver));
                }
                ShipScene.SetActive(true);
                pos = ShipScene.transform.localPosition;
                pos.x = 720;
                ShipScene.transform.localPosition = pos;
                pos.x = 0;
                HOTween.To(ShipScene.transform, .5f,
                            new TweenParms()
                                 .Prop("localPosition", pos)
                                 .OnComplete(OnShowShip));
                break;
            #endregion

        }

        // After any switch, the builder popup is parked at y 1350 and the worker, supply and
        // dragon views are given that same position.
        pos = builderTable.transform.parent.parent.parent.localPosition;
        pos.y = 1350;
        builderTable.transform.parent.parent.parent.localPosition = pos;
        workerView.localPosition = pos;
        supplyView.localPosition = pos;
        dragonView.localPosition = pos;


        // Focus is cleared on every visible tab and then given to the tapped one.
        roomTap.GetComponent<SpongeBtn>().SetFocus(false);
        if (outsideTap.activeInHierarchy){ outsideTap.GetComponent<SpongeBtn>().SetFocus(false); }
        if (pathTap.activeInHierarchy) { pathTap.GetComponent<SpongeBtn>().SetFocus(false); }
        if (shipTap.activeInHierarchy) { shipTap.GetComponent<SpongeBtn>().SetFocus(false); }
        obj.GetComponent<SpongeBtn>().SetFocus(true);


    }

    /// <summary>
    /// Toggles the inventory panel between shown (x 0) and hidden (x -340). Taps are ignored while
    /// the panel or arrow is tweening or while the panel sits strictly between those two positions.
    /// </summary>
    void InvenArowClick(GameObject obj)
    {
        if (HOTween.IsTweening(ItemsTable.transform.parent.parent)) { return; }

        UnityEngine.Transform arrow = ItemsTable.transform.parent.parent.Find("InvenArrow");
        if (HOTween.IsTweening(arrow)) { return; }

        Vector3 pos = ItemsTable.transform.parent.parent.localPosition;
        if ((-340f < pos.x) && (pos.x < 0))
        {
            return;
        }

        GameManager.Instance.Btn_sound();

        TweenScale scale = ItemsTable.transform.parent.parent.Find("InvenArrow/arrow").GetComponent<TweenScale>();
        scale.enabled = true;

        // Above -170 counts as shown, so the panel slides to -340 and InvenHideDone finishes.
        // Otherwise the arrow first bounces to x -20, and then the table is switched on, redrawn
        // and slid back to 0.
        if (pos.x > -170f)
        {
            scale.from.x = -1;
            scale.to.x = 1;
            pos.x = -340f;
            HOTween.To(ItemsTable.transform.parent.parent, .5f,
                       new TweenParms()
                            .Prop("localPosition", pos)
                            .OnComplete(InvenHideDone));

        }
        else
        {
            scale.from.x = 1;
            scale.to.x = -1;
            Vector3 pos2 = arrow.localPosition;
            pos2.x = -20;

            // The swipe collider is off while the panel is shown; InvenHideDone turns it back on.
            ItemsTable.transform.parent.parent.Find("InvenArrow/Swipe").GetComponent<BoxCollider>().enabled = false;

            HOTween.To(arrow, .3f,  new TweenParms()
                                            .Prop("localPosition", pos2)
                                            .Ease(EaseType.EaseOutBack)
                                            .OnComplete(()=>{
                pos.x = 0;
                ItemsTable.transform.parent.gameObject.SetActive(true);
                ItemReposition();
                HOTween.To(ItemsTable.transform.parent.parent, .5f,
                           new TweenParms()
                                .Prop("localPosition", pos));
                        }));

        }
    }

    /// <summary>
    /// Runs after the panel reaches x -340. It bounces the arrow to x 20, switches the table's
    /// parent off and turns the swipe collider back on.
    /// </summary>
    void InvenHideDone()
    {
        UnityEngine.Transform arrow = ItemsTable.transform.parent.parent.Find("InvenArrow");
        Vector3 pos2 = arrow.localPosition;
        pos2.x = 20;
        HOTween.To(arrow, .3f, new TweenParms()
                                            .Prop("localPosition", pos2)
                                            .Ease(EaseType.EaseOutBack));
        ItemsTable.transform.parent.gameObject.SetActive(false);

        ItemsTable.transform.parent.parent.Find("InvenArrow/Swipe").GetComponent<BoxCollider>().enabled = true;
    }

    /// <summary>
    /// Tween callback that switches off the scene that just slid away.
    /// </summary>
    void MakeInActive(GameObject obj)
    {
        obj.SetActive(false);
    }

    /// <summary>
    /// Tween callback for returning to the room. It switches off the scene that slid back, moves
    /// the inventory panel under RoomScene with depth -1, and updates the title. It then repeats
    /// the fire and room lines if they changed while away, promotes level 3 to 4, and reports the
    /// score.
    /// </summary>
    void OnBackHome(GameObject obj)
    {
        GameManager.Instance.activeModule = ActiveModule.Room;
        obj.SetActive(false);

        Vector3 pos = this.ItemsTable.transform.parent.parent.localPosition;

        ItemsTable.transform.parent.parent.GetComponent<UIPanel>().depth = -1;

        villageTable.transform.parent.GetComponent<UIPanel>().depth = -1;
        storesTable.transform.parent.GetComponent<UIPanel>().depth = -1;

        this.ItemsTable.transform.parent.parent.parent = RoomScene.transform;
        this.ItemsTable.transform.parent.parent.localPosition = pos;


        GameManager.Instance.activeModule = ActiveModule.Room;

        setTitle();

        if (room.changed)
        {
            notify(string.Format(GameManager.Instance.getString("the fire is {0}"), GameManager.Instance.getString(((FireEnum)GameManager.Instance.getGame("fire")).ToString())));
            notify(string.Format(GameManager.Instance.getString("the room is {0}"), GameManager.Instance.getString(((TempEnum)GameManager.Instance.getGame("temperature")).ToString())));

            room.changed = false;
        }

        // Level 3 is promoted here, not in updateBuilderState, so the builder appears when the
        // player comes back to the room. Her income is 2 wood on each tick of a 10 delay.
        if (GameManager.Instance.getGame("level") == 3)
        {
            GameManager.Instance.addGame("level", 1);
            setIncome("builder", 10, new Dictionary<string, float>() { { "wood", 2 } });
            notify(GameManager.Instance.getString("the stranger is standing by the fire. she says she can help. says she builds things."));
        }

        ItemReposition();



        //need to show room score on leader
        var score = (int)Splash.calculateScore();

        // The score from Splash.calculateScore is sent to the native layer and stored under
        // "score". Passing 3000 unlocks the achievement once, guarded by the productionking entry.
        GameManager.Instance.ToMobileNative("leader1", score.ToString());

        GameManager.Instance.setGame("score", score);

        if ((score > 3000) && (!GameManager.Instance.game.ContainsKey("productionking")))
        {
            GameManager.Instance.ToMobileNative("achieve", "6");
            GameManager.Instance.addGame("productionking", 1);
            GameManager.Instance.showAchievmentPopup("the town was rumored that there is full of everything.3000 points of materials score achieved.");
        }
    }

    /// <summary>
    /// Craft or build handler, called from a popup button. Nothing is made while the temperature is
    /// 1 or lower. Otherwise it checks the maximum, checks and takes every cost, and then adds one
    /// of the thing.
    /// </summary>
    void build(GameObject obj)
    {
        string Name = obj.transform.parent.parent.gameObject.name;

        if (GameManager.Instance.game["temperature"] <= 1)
        {
            notify(GameManager.Instance.getString("builder just shivers"));
            notenoughMaterial();
            return;
        }

        ItemCraftable craft = room.Craftables[Name];
        float cur = 0;
        // Goods, weapons, tools and upgrades are counted in stores, and buildings in buildings. A
        // negative count is treated as 0 before the maximum check.
        switch (craft.type)
        {
            case "good":
            case "weapon":
            case "tool":
            case "upgrade":
                cur = GameManager.Instance.getStore(Name);
                break;
            case "building":
                cur = GameManager.Instance.getBuilding(Name);
                break;
        }

        if (cur < 0)
        {
            cur = 0f;
        }

        //Have a Max,  don't make the other one.
        if (craft.maximum > 0 && craft.maximum <= cur)
        {
            return;
        }

        // Every cost is checked before anything is taken, so a shortage leaves the stores
        // untouched. Example: a cost of 10 wood and 5 fur against 12 wood and 3 fur logs "not
        // enough fur" and spends nothing.
        Dictionary<string, float> materialUses = new Dictionary<string, float>();

        Dictionary<string, float> cost = craft.cost();
        foreach (var item in cost.Keys)
        {
            //Calc the material first
            float n = GameManager.Instance.getStore(item);
            if (n < cost[item])
            {
                notify(GameManager.Instance.getString("not enough " + item));
                notenoughMaterial();
                return;
            }
            materialUses.Add(item, -cost[item]);
        }

        // All deductions go into one addStoreM call as negative amounts.
        GameManager.Instance.addStoreM(materialUses);

        notify(GameManager.Instance.getString(craft.buildMsg));

        switch (craft.type)
        {
            case "good":
            case "weapon":
            case "tool":
            case "upgrade":
                GameManager.Instance.addStore(Name, 1);
                // The popup is refreshed under the name matching the type. If it currently shows
                // another name, updatebuildPopUp returns at once.
                updatebuildPopUp("craft");
                break;
            case "building":
                GameManager.Instance.addBuilding(Name, 1);
                updatebuildPopUp("build");
                AudioClip clip = (AudioClip)Resources.Load("Sounds/build", typeof(AudioClip));
                GameManager.Instance.Effect_sound(clip);
                break;
        }
    }

    /// <summary>
    /// Trade handler. It follows build's maximum and cost checks, with no temperature gate. It also
    /// opens the path when the compass is bought, and sends a "buy&amp;name" event to the native
    /// layer.
    /// </summary>
    void buy(GameObject obj)
    {
        string Name = obj.transform.parent.parent.gameObject.name;

        ItemCraftable buy = room.TradeGoods[Name];
       
        float cur = GameManager.Instance.getStore(Name);


        if (cur < 0)
        {
            cur = 0f;
        }

        //Have a Max,  don't make the other one.
        if (buy.maximum > 0 && buy.maximum <= cur)
        {
            return;
        }


        Dictionary<string, float> materialUses = new Dictionary<string, float>();

        Dictionary<string, float> cost = buy.cost();
        foreach (var item in cost.Keys)
        {
            //Calc the material first
            float n = GameManager.Instance.getStore(item);
            if (n < cost[item])
            {
                notify(GameManager.Instance.getString("not enough " + item));
                notenoughMaterial();
                return;
            }
            materialUses.Add(item, -cost[item]);
        }

        GameManager.Instance.addStoreM(materialUses);

        if (buy.buildMsg != null)
        {
            notify(GameManager.Instance.getString(buy.buildMsg));
        }

        GameManager.Instance.addStore(Name, 1);

        if (Name == "compass")
        {
            openPath();
        }

        updatebuildPopUp("buy");

        GameManager.Instance.ToMobileNative("flurry", "buy&" + Name);
    }

    /// <summary>
    /// Shows the path tab with a new-item badge. The first time, it also records "openpath" and
    /// shows the achievement.
    /// </summary>
    public void openPath()
    {
        GameManager.Instance.ToMobileNative("flurry", "compass");
        pathTap.SetActive(true);
        tapLock[1].SetActive(false);

        addNewObject(pathTap, true);


        if (GameManager.Instance.game.ContainsKey("openpath") == false)
        {
            GameManager.Instance.ToMobileNative("achieve", "3");
            GameManager.Instance.addGame("openpath", 1);
            GameManager.Instance.showAchievmentPopup("It is time to explore.");
        }
    }
    /// <summary>
    /// Records thieves and starts their repeating drain through setIncome: each tick passes 10
    /// wood, 5 fur and 5 meat, as negative amounts, to addStolen.
    /// </summary>
    public void startThieves()
    {
        GameManager.Instance.addGame("thieves", 1);
        setIncome("thieves", 10, new Dictionary<string, float>() { { "wood", -10 }, { "fur", -5 }, { "meat", -5 } });
    }

    
    /// <summary>
    /// With add true, the newObject badge prefab is attached to g. Its local position is taken
    /// before parenting and set again afterwards, because assigning the parent keeps the world
    /// position. With add false, any badge named newObject under g is destroyed.
    /// </summary>
    public void addNewObject(GameObject g, bool add)
    {
        if (add == true)
        {
            GameObject child = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/newObject"));

            Vector3 pos = child.transform.localPosition;
            child.name = "newObject";
            child.transform.parent = g.transform;
            child.transform.localScale = Vector3.one;
            child.transform.localPosition = pos;
        }
        else
        {
            UnityEngine.Transform child = g.transform.Find("newObject");
            if (child != null)
            {
                GameObject.Destroy(child.gameObject);
                
            }
           
        }

       
        return;
    }




}
