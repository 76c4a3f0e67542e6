/*
 * Runs the village ("outside") tab. It picks a village title from the hut count, shows the trap
 * button only when traps exist, and sets the gather and trap cooldowns. It runs a
 * self-rescheduling arrival loop that adds population. It keeps one income timer per worker type,
 * which moves goods in the stores. It builds the worker rows with +/- buttons. All game state
 * (buildings, workers, stores, population) is read and written through the GameManager.Instance
 * singleton. Awake must set cooldowns first, and each OnEnable refreshes buttons, registers worker
 * types and starts income. The income table is static, so its timers are shared by every instance
 * of this component.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;

// outside action tab
public class OutsideTap : MonoBehaviour
{

    /// <summary>
    /// Used only to start the visitor event, and only when no other event is active.
    /// </summary>
    public EventManager eventManager;                       // event manager variable
    /// <summary>
    /// Retitled on every OnEnable from the current hut count.
    /// </summary>
    public LocalText OutSideText;          			        // village intro text
    /// <summary>
    /// Its cooltime is set in Awake from _GATHER_DELAY, and pressing it runs gatherWood.
    /// </summary>
    public CoolingBtn GatherBtn;                            // gather wood button
    /// <summary>
    /// Its cooltime is set in Awake from _TRAPS_DELAY, and it is hidden while no trap is built.
    /// </summary>
    public CoolingBtn TrapBtn;                              // check traps button
    /// <summary>
    /// Holds one row per worker, each named after its worker key so later code can find it by name.
    /// The object three parents up is the panel that clickWorkersView slides in and out.
    /// </summary>
    public UITable workerTable;                             // workers view

    /// <summary>
    /// Lowered to .2 in debug mode before it is given to the button.
    /// </summary>
    private float     _GATHER_DELAY = 15;                   // gather wood delay
    /// <summary>
    /// Lowered to .2 in debug mode, like the gather delay.
    /// </summary>
    private float     _TRAPS_DELAY = 30;                    // check traps delay
    /// <summary>
    /// Min and max of the random wait between arrivals, in minutes: times 60 gives 30–180 seconds,
    /// times 6 in debug mode gives 3–18.
    /// </summary>
    private float[]   _POP_DELAY = new float[] { 0.5f, 3 }; // new person arrived delay
    //                                  worker                 delay    income
    private static Dictionary<string, ItemOutSide> _INCOME = new Dictionary<string, ItemOutSide> { //woker income
        { "gatherer", new ItemOutSide() {
                delay = 10,
                stores = new Dictionary<string, float> { {"wood",       1} }
            }
        },
        { "hunter", new ItemOutSide() {
                delay = 10,
                stores = new Dictionary<string, float> { {"fur",        .5f},
                                                         {"meat",       .5f} }
            }
        },
        { "trapper", new ItemOutSide() {
                delay = 10,
                stores = new Dictionary<string, float> { {"meat",       -1},
                                                         {"bait",       1} }
            }
        },
        { "tanner", new ItemOutSide() {
                delay = 10,
                stores = new Dictionary<string, float> { {"fur",        -5},
                                                         {"leather",    1} }
            }
        },
        { "charcutier", new ItemOutSide() {
                delay = 10,
                stores = new Dictionary<string, float> { {"meat",       -5},
                                        	             {"wood" ,      -5},
                                                         {"cured meat", 1} }
            }
        },
        { "iron miner", new ItemOutSide() {
                delay = 10,
                stores = new Dictionary<string, float> { {"cured meat", -1},
                                                         {"iron",   1} }
            }
        },
        { "coal miner", new ItemOutSide() {
                delay = 10,
                stores = new Dictionary<string, float> { {"cured meat", -1},
                                                         {"coal",   1} }
            }
        },
        { "sulphur miner", new ItemOutSide() {
                delay = 10,
                stores = new Dictionary<string, float> { {"cured meat", -1},
                                                         {"sulphur",   1} }
            }
        },
        { "steelworker", new ItemOutSide() {
                delay = 10,
                stores = new Dictionary<string, float> { {"iron",   -1},
                                                         {"coal",   -1},
                                                         {"steel",  1} }
            }
        },
        { "armourer", new ItemOutSide() {
                delay = 10,
                stores = new Dictionary<string, float> { {"steel",  -1},
                                                         {"sulphur",-1},
                                                         {"bullets",1} }
            }
        }
    };

    /// <summary>
    /// Sets both cooltimes once; the debug override must run before the assignment or the buttons
    /// keep the long delays.
    /// </summary>
    void Awake()
    {
        if(GameManager.Instance.debugMode) {
            _GATHER_DELAY = .2f;
            _TRAPS_DELAY = .2f;
        }
        TrapBtn.cooltime = _TRAPS_DELAY;
        GatherBtn.cooltime = _GATHER_DELAY;
    }

    /// <summary>
    /// Runs each time the tab is shown, so every step here must be safe to repeat.
    /// </summary>
    void OnEnable()
    {
        updateTrapButton();
        updateVillage();
        // increasePopulation reschedules itself, so without the IsInvoking check every re-enable
        // would start another parallel arrival loop. With no huts the loop never starts.
        if (GameManager.Instance.getBuilding("hut") > 0 && !IsInvoking("increasePopulation"))
        {
            schedulePopIncrease();
        }
        int huts = GameManager.Instance.getBuilding("hut");
        // Example: 3 huts fall in the "<= 4" branch, giving "A Tiny Village"; 9 huts give "A Large
        // Village"; 15 or more give "A Raucous Village".
        string villageIntroText =
            huts == 0 ? "A Silent Forest" :
            huts == 1 ? "A Lonely Hut" :
            huts <= 4 ? "A Tiny Village" :
            huts <= 8 ? "A Modest Village" :
            huts <= 14 ? "A Large Village" : "A Raucous Village";
        OutSideText.changeText(villageIntroText);
    }

    // check has traps or not to show check traps button
    public void updateTrapButton()
    {
        // Toggles the button's whole GameObject, so it reappears as soon as a trap is built and
        // this is called again.
        if (GameManager.Instance.getBuilding("trap") > 0)
        {
            TrapBtn.gameObject.SetActive(true);
        }
        else
        {
            TrapBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// For each built building, registers the worker types it unlocks. The workers view is rebuilt
    /// whenever a new type was added, possibly once per such building. Income timers are then
    /// started for every staffed type.
    /// </summary>
    public void updateVillage() 
    {
        foreach (string name in GameManager.Instance.buildings.Keys) 
        {
            if (checkWorker(name)) 
            {
                updateWorkersView();
            }
        }
        updateVillageIncome();
    }

    // check has worker in a building 
    private bool checkWorker(string building) {
        // Buildings missing from this map unlock no worker type, and checkWorker returns false for
        // them.
        Dictionary<string, List<string>> buildToWorkerDictionary = new Dictionary<string, List<string>>() {
            { "lodge", new List<string>() { "hunter", "trapper" } },
            { "tannery", new List<string>() { "tanner" } },
            { "smokehouse", new List<string>() { "charcutier" } },
            { "iron mine", new List<string>() { "iron miner" } },
            { "coal mine", new List<string>() { "coal miner" } },
            { "sulphur mine", new List<string>() { "sulphur miner" } },
            { "steelworks", new List<string>() { "steelworker" } },
            { "armoury", new List<string>() { "armourer" } },
        };
        bool hasNew = false;
        if (buildToWorkerDictionary.ContainsKey(building)) 
        {
            List<string> names = buildToWorkerDictionary[building];
            for (int i = 0; i < names.Count; i++) 
            {
                string name = names[i];
                if (GameManager.Instance.buildings.ContainsKey(building) && 
                	!GameManager.Instance.workers.ContainsKey(name)) 
                {
                    // New worker types start with nobody assigned, so their row shows 0 and they
                    // produce nothing until staffed.
                    GameManager.Instance.workers.Add(name, 0);
                    hasNew = true;
                }
            }
        }
        return hasNew;
    }

    // a new one was arrived
    private void increasePopulation() 
    {
        // Free housing left. Example: 3 huts allow 12, so a population of 5 leaves 7.
        int left = getMaxPopulation() - GameManager.Instance.getGame("population");
        if (left > 0)
        {
            // Adds between half and all of the free space, capped at 30. Example: left 7 gives 7/2
            // = 3 in integer division, so 3 + 3×Random.value truncates to 3 (or 6 only at value
            // 1). With left 1, 1/2 is 0, so the clamp raises it to 1.
            int addPeople = Mathf.Clamp((int)(Random.value * (left / 2) + left / 2), 1, 30);
			
            string msg 		= string.Empty;
            string imgfile 	= string.Empty;
            // Bands: 1 is a stranger, 2–4 a family, 5–9 a group, 10–15 a convoy, and 16–30
            // booming.
            if (addPeople == 1) 
            {
                msg = "a stranger arrives in the night";
                imgfile = "arrival1_stranger";
            }
            else if (addPeople < 5) 
            {
                msg = "a weathered family takes up in one of the huts.";
                imgfile = "arrival2_family";
            }
            else if (addPeople < 10) 
            {
                msg = "a small group arrives, all dust and bones.";
                imgfile = "arrival3_group";
            }
            else if (addPeople < 16) 
            {
                msg = "a convoy lurches in, equal parts worry and hope.";
                imgfile = "arrival4_convoy";
            }
            else 
            {
                msg = "the town's booming. word does get around.";
                imgfile = "arrival5_booming";
            }
            // Population is raised before income is updated, so the gatherer count (population
            // minus assigned workers) already includes the newcomers.
            GameManager.Instance.addGame("population", addPeople);
            // May start the gatherer timer if the village had no free gatherers before this
            // arrival.
            updateVillageIncome();
			
            // A one-scene event whose single "accept" button leads to "end".
            EventParam eventparam = new EventParam {
                title 	 = "The Visitor",
                imagefile = imgfile,

                scenes = new Dictionary<string, scenesParam>() {
                    {"start", new scenesParam() {
                            text = new string[] {msg},
                            notification    = msg,

                            blink = true,       // flash event title when is done
                            buttons = new Dictionary<string, Buttons>() {
                                { "accept", new Buttons() {
                                        nextScene = new Dictionary<string, float>() { { "end", 1 } }
                                    }
                                }
                            }
                        }
                    }
                }
            };
            // If another event is showing, the arrival still counts but its message is dropped.
            if (eventManager.activeEvent() == null){
                eventManager.startEvent(eventparam);
            }
        }
        // Always reschedules, even when the village is full, so arrivals resume once more huts are
        // built.
        schedulePopIncrease();
    }

    // schadule new person arrival
    private void schedulePopIncrease()
    {
        // A random float between the two bounds; the multiplier below turns it into seconds for
        // Invoke.
        float wait = Random.Range(_POP_DELAY[0], _POP_DELAY[1]);
        if (GameManager.Instance.debugMode)
        {
            Invoke("increasePopulation", wait * 6);
        }
        else
        {
            Invoke("increasePopulation", wait * 60);
        }
    }

    // update village income by worker
    private void updateVillageIncome() {
        // Iterates over a copy of the keys, because setIncome writes _INCOME[worker] back. Writing
        // to a Dictionary while enumerating its live Keys throws.
        foreach (string worker in _INCOME.Keys.ToList()) {
            int headcount = 0;
            // Gatherers are not stored in workers; they are whoever is left unassigned.
            if (worker == "gatherer")
                headcount = getNumGatherers();
            else if (GameManager.Instance.workers.ContainsKey(worker))
                headcount = GameManager.Instance.workers[worker];
            // Types with nobody on them get no timer; an existing timer stops itself on its next
            // tick.
            if (headcount > 0) {
                setIncome(worker);
            }
        }
    }

    // worker income
    private void setIncome(string worker) 
    {
        // The table entry keeps the timer, so later calls can see whether one is already running.
        ItemOutSide income = _INCOME[worker];
        // Only starts a timer when none exists or the last one stopped, so repeated calls never
        // stack producers for the same worker.
        if (income._timer == null || income._timer.getStop()) 
        {
            // In debug mode every worker ticks every 2 instead of the table delay.
            int delay = income.delay;
            if (GameManager.Instance.debugMode) {
                delay = 2;
            }
            // Headcount is read again inside the callback on each tick, so assignment changes take
            // effect without restarting the timer.
            income._timer = new Timer(delay, true, () => {
                int headcount = 0;
                if (worker == "gatherer") {
                    headcount = getNumGatherers();
                } else if (GameManager.Instance.workers.ContainsKey(worker)) {
                    headcount = GameManager.Instance.workers[worker];
                }
                if (headcount > 0) {
                    bool goIncom = true;
                    Dictionary<string, float> item = new Dictionary<string, float>();
                    foreach (string itemName in income.stores.Keys) {
                        float stored = GameManager.Instance.getStore(itemName);
                        // All or nothing: if any input would drop below zero, no store changes on
                        // this tick. Example: 2 charcutiers with 8 meat give 8 + (-5×2) = -2, so
                        // no cured meat is made and no wood is spent.
                        if (stored + income.stores[itemName] * headcount < 0) 
                        {
                            goIncom = false;
                        }
                        // Each rate is scaled by headcount: 3 hunters give 1.5 fur and 1.5 meat
                        // per tick.
                        item.Add(itemName, income.stores[itemName] * headcount);
                    }

                    if (goIncom) 
                    {
                        GameManager.Instance.addStoreM(item);
                    }
                } else {
                    // With nobody left on the job the timer stops, and a later setIncome call will
                    // create a fresh one.
                    income._timer.Stop();
                }
            });
            // The coroutine runs on GameManager, not on this component, so deactivating this tab
            // does not stop income.
            GameManager.Instance.StartCoroutine(income._timer.Start());
            // Writes the entry back so its _timer is visible to the check above on later calls.
            _INCOME[worker] = income;
        }
    }

    // get number of gatherers
    private int getNumGatherers() 
    {
        // Starts from total population and subtracts every assigned worker. Example: population 10
        // with 3 hunters and 2 trappers leaves 5 gatherers.
        int gatherers = GameManager.Instance.getGame("population");
        foreach (var pair in GameManager.Instance.workers) {
            gatherers -= GameManager.Instance.workers[pair.Key];
        }
        return gatherers;
    }

    // get total, maximum number of living-people
    public static int getMaxPopulation()
    {
        // Each hut houses 4, so 3 huts cap population at 12.
        return GameManager.Instance.getBuilding("hut") * 4;
    }

    // add wood when tap Gather button
    private void gatherWood(GameObject obj)
    {
        GameManager.Instance.gameScene.notify(GameManager.Instance.getString("dry brush and dead branches litter the forest floor"));
        // A cart multiplies the yield by 4, giving 16 wood per tap instead of 4.
        float modifier = GameManager.Instance.getBuilding("cart") > 0 ? 4 * 4 : 4;
        GameManager.Instance.addStore("wood", modifier);
        // Fires whenever the truncated wood total lands on a multiple of 1000 after this addition,
        // and passes that total in the message.
        if ((int)GameManager.Instance.stores["wood"] % 1000 == 0) {
            GameManager.Instance.ToMobileNative("flurry", "wood&" + (int)GameManager.Instance.stores["wood"]);
        }
    }

    // check traps when tap check traps button
    Itemdrop[] TrapDrops = new Itemdrop[] {
        new Itemdrop { rollUnder = 0.25f,	name = "fur", 		message = "scraps of fur" },
        new Itemdrop { rollUnder = 0.375f,	name = "meat", 		message = "bits of meat" },
        new Itemdrop { rollUnder = 0.425f,	name = "scales", 	message = "strange scales" },
        new Itemdrop { rollUnder = 0.465f,	name = "teeth", 	message = "scattered teeth" },
        new Itemdrop { rollUnder = 0.4975f,	name = "cloth",		message = "tattered cloth" },
        new Itemdrop { rollUnder = 0.5f,	name = "charm",		message = "a crudely made charm" }
    };
    /// <summary>
    /// Each drop's rollUnder is a cumulative threshold checked in order, and the first match wins.
    /// This gives chances of .25 fur, .125 meat, .05 scales, .04 teeth, .0325 cloth and .0025
    /// charm; a roll of .5 or more yields nothing.
    /// </summary>
    private void checkTraps(GameObject obj)
    {
        Dictionary<string, float> item = new Dictionary<string, float>();
        List<string> loot = new List<string>();
        int maxTraps = GameManager.Instance.getBuilding("trap");
        float bait = GameManager.Instance.getStore("bait");
        // Every trap rolls once, and each trap that can be baited rolls once more. Example: 5
        // traps with 2 bait give 7 rolls; with 9 bait only 5 are used, giving 10 rolls.
        float numTraps = maxTraps + (bait < maxTraps ? bait : maxTraps);
        for (int i = 0; i < numTraps; i++)
        {
            float roll = Random.value;
            for (int j = 0; j < TrapDrops.Length; j++)
            {
                Itemdrop drop = TrapDrops[j];
                if (roll < drop.rollUnder)
                {
                    // Each item's message is added once, at its first appearance, so the notice
                    // lists items in the order they first came up.
                    if (!item.ContainsKey(drop.name))
                    {
                        item.Add(drop.name, 0);
                        loot.Add(GameManager.Instance.getString(drop.message));
                    }
                    item[drop.name]++;
                    break;
                }
            }
        }
        string notify = GameManager.Instance.getString("the traps contain") + " ";
        // Joins the messages as "a", "a and b" or "a, b and c". With no loot the notice is just
        // the prefix.
        for (int i = 0, len = loot.Count; i < len; i++)
        {
            if (len > 1 && i > 0 && i < (len - 1))
            {
                notify += ", ";
            }
            else if (len > 1 && i == (len - 1))
            {
                notify += " " + GameManager.Instance.getString("and");
                notify += " ";
            }
            notify += loot[i];
        }
        // Bait used equals the number of baited traps, min(bait, traps). It is stored as a
        // negative amount even when it is zero.
        float numBait = bait < maxTraps ? bait : maxTraps;
        item["bait"] = -numBait;
        GameManager.Instance.gameScene.notify(notify);
        // All rolled items and the bait cost are applied to the stores in one call.
        GameManager.Instance.addStoreM(item);
    }

    /// <summary>
    /// Adds "+" to positive amounts, while negative ones already show "-". Example: 1.5 over delay
    /// 10 is filled into the localized "{0} per {1}s" template as "+1.5" and 10.
    /// </summary>
    private string getIncomeMsg(float num, int delay) {
        return string.Format(GameManager.Instance.getString("{0} per {1}s"), (num > 0 ? "+" : string.Empty) + num, delay);
    }

    // open and close worker view
    private void clickWorkersView(GameObject g) {
        // The panel three parents above the table counts as closed when its y is above 1000.
        Vector3 pos = workerTable.transform.parent.parent.parent.localPosition;
        if (pos.y > 1000) {
            // Opening moves the panel to 518 and fills the rows first, so they are ready as it
            // slides in.
            pos.y = 518;
            updateWorkersView();
        }
        else {
            pos.y = 1350;
        }
        HOTween.To(workerTable.transform.parent.parent.parent, .5f, new TweenParms()
          .Prop("localPosition", pos)
          .OnComplete(() => {
            // Only after a close tween: rows are destroyed and the scroll panel's offset and clip
            // are reset, so the next open rebuilds from the top.
            if (pos.y == 1350) {
              Utils.DestroyAllChild(workerTable.transform);
              
              UIPanel panel = workerTable.transform.parent.GetComponent<UIPanel>();
              Vector3 pos1 = panel.transform.localPosition;
              pos1.y = 0;
              panel.transform.localPosition = pos1;
              panel.clipOffset = Vector2.zero;
            }
          }));
    }

    // update workers view
    public void updateWorkersView() {
        // Starts any income timers the current assignments need before the rows are drawn.
        updateVillageIncome();
        //gatherer
        int gatherers = getNumGatherers();
        string object_name = "gatherer";
        // A row is found by its GameObject name, so a row is created only once and later calls
        // just refresh its numbers.
        Transform row = workerTable.transform.Find(object_name);
        GameObject g;
        if (row == null) {
            g = (GameObject)Instantiate(Resources.Load("Prefabs/worker"));
            g.transform.parent        = workerTable.transform;
            g.transform.localScale    = Vector3.one;
            g.transform.localPosition = Vector3.zero;

            g.name = object_name;
            g.transform.Find("name").GetComponent<LocalText>().changeText(object_name);
            g.transform.Find("name/num").GetComponent<UILabel>().text = gatherers.ToString();
            // Gatherers get no +/- buttons, because their count is only what is left after the
            // other assignments.
            g.transform.Find("child/updown").gameObject.SetActive(false);

            UITable table = g.GetComponentInChildren<UITable>();
            foreach (var pair in _INCOME[object_name].stores) {
                GameObject obj = (GameObject)Instantiate(Resources.Load("Prefabs/good"));
                obj.name = pair.Key;
                obj.transform.GetComponent<LocalText>().changeText(pair.Key);
                UILabel label = obj.transform.Find("Num").GetComponent<UILabel>();
                Vector3 pos = label.transform.localPosition;
                // Moves each amount label 110 to the right of its position in the prefab.
                pos.x += 110;
                label.transform.localPosition = pos;
                label.text = getIncomeMsg(pair.Value * gatherers, _INCOME[object_name].delay);
                obj.transform.parent        = table.transform;
                obj.transform.localScale    = Vector3.one;
                obj.transform.localPosition = Vector3.zero;
            }
            table.Reposition();
        }
        else {
            g = row.gameObject;
            g.transform.Find("name/num").GetComponent<UILabel>().text = gatherers.ToString();
            UITable table = g.GetComponentInChildren<UITable>();
            foreach (var pair in _INCOME[object_name].stores) {
                // The refresh path expects a child named after every store key, as created in the
                // branch above.
                GameObject obj = table.transform.Find(pair.Key).gameObject;
                UILabel label = obj.transform.Find("Num").GetComponent<UILabel>();
                label.text = getIncomeMsg(pair.Value * gatherers, _INCOME[object_name].delay);
            }
        }
        //wokers
        foreach (var key in GameManager.Instance.workers.Keys) {
            int assigned = GameManager.Instance.workers[key];
            row = workerTable.transform.Find(key);
            if (row == null) {
                g = (GameObject)Instantiate(Resources.Load("Prefabs/worker"));
                g.transform.parent        = workerTable.transform;
                g.transform.localScale    = Vector3.one;
                g.transform.localPosition = Vector3.zero;

                g.name = key;
                g.transform.Find("name").GetComponent<LocalText>().changeText(key);
                g.transform.Find("name/num").GetComponent<UILabel>().text = assigned.ToString();
                UITable table = g.GetComponentInChildren<UITable>();
                foreach (var pair in _INCOME[key].stores) {
                    GameObject obj = (GameObject)Instantiate(Resources.Load("Prefabs/good"));
                    obj.name = pair.Key;
                    obj.transform.GetComponent<LocalText>().changeText(pair.Key);
                    UILabel label = obj.transform.Find("Num").GetComponent<UILabel>();
                    Vector3 pos = label.transform.localPosition;
                    pos.x += 110;
                    label.transform.localPosition = pos;
                    label.text = getIncomeMsg(pair.Value * assigned, _INCOME[key].delay);
                    obj.transform.parent        = table.transform;
                    obj.transform.localScale    = Vector3.one;
                    obj.transform.localPosition = Vector3.zero;
                }
                table.Reposition();
            }
            else {
                g = row.gameObject;
                g.transform.Find("name/num").GetComponent<UILabel>().text = assigned.ToString();
                UITable table = g.GetComponentInChildren<UITable>();
                foreach (var pair in _INCOME[key].stores) {
                    GameObject obj = table.transform.Find(pair.Key).gameObject;
                    UILabel label = obj.transform.Find("Num").GetComponent<UILabel>();
                    label.text = getIncomeMsg(pair.Value * assigned, _INCOME[key].delay);
                }
            }
            // Moves the +/- block after the goods so it is laid out last within the row.
            g.transform.Find("child/updown").SetAsLastSibling();

            // Each button calls the named method on this component; the button object passed in is
            // used there to find its row.
            SpongeBtn up = g.transform.Find("child/updown/+").GetComponent<SpongeBtn>();
            up.target  = gameObject;
            up.message = "increaseWorker";

            SpongeBtn down = g.transform.Find("child/updown/-").GetComponent<SpongeBtn>();
            down.target  = gameObject;
            down.message = "decreaseWorker";

            // Assigning is blocked when no free gatherers remain, and removing is blocked when the
            // count is already zero.
            if (gatherers == 0)
                up.setDisable(true);
            else 
                up.setDisable(false);
            if (assigned == 0)
                down.setDisable(true);
            else
                down.setDisable(false);
        }

        // After all rows are built or refreshed, the whole table is laid out once, following a 0.2
        // delay.
        StartCoroutine(Timer.Start(.2f, false, () => {
            workerTable.Reposition();
        }));
    }

    // worker button rtncode
    private void increaseWorker(GameObject g) {
        // The row named by the worker key sits three parents above the "+" button (+ → updown →
        // child → row). One person moves from the gatherers only if a free one exists.
        if (getNumGatherers() > 0) {
            GameManager.Instance.addWoker(g.transform.parent.parent.parent.name, 1);
        }
    }
    
    private void decreaseWorker(GameObject g) {
        // The worker key is the name of the row three parents above the "-" button.
        string key = g.transform.parent.parent.parent.name;
        // Lowers the count only while it is above zero, so it does not go negative here, and that
        // person becomes a gatherer again.
        if (GameManager.Instance.workers[key] > 0) {
            GameManager.Instance.addWoker(key, -1);
        }
    }
}
