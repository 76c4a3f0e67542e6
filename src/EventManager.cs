/*
 * Runs random timed events shown in a popup. Start fills a pool from the room, global and outside
 * event sets and schedules triggerEvent. triggerEvent draws one available event when none is
 * active, then reschedules itself. The active event is the first entry of eventStack: loadScene
 * runs a scene's effects, and startStory rebuilds the popup's title, image, text lines and choice
 * buttons. Clicks reach eventBtnClick, which applies a free choice and moves to a rolled next
 * scene, or opens a purchase popup that eventPopupBuyClick settles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/*
Params for each scene: "onLoad", "text", "buttons".
buttons params: available, onChoose, reward, nextScene, cost.
*/


public class EventManager : MonoBehaviour {

	/// <summary>
	/// Minimum and maximum wait between event checks, in minutes; scheduleNextEvent converts the
	/// roll to seconds.
	/// </summary>
	private float[] _EVENT_TIME_RANGE = new float[]{2f,4f};

	/// <summary>
	/// Every candidate event; triggerEvent filters it with isAvailable on each check.
	/// </summary>
	private List<EventParam> EventPool = new List<EventParam>();
	/// <summary>
	/// Started events, newest first; only the entry at index 0 is shown and acted on.
	/// </summary>
	private List<EventParam> eventStack = new List<EventParam>();

	/// <summary>
	/// Images assigned in the editor; getEventImage picks one by the event's imagefile name.
	/// </summary>
	public Sprite village1_ruined_traps;
	public Sprite village6_fire;
	public Sprite village4_sickness;
	public Sprite village5_epidemic;
	public Sprite village2_beast_attack;
	public Sprite village3_soldier_attack;
	public Sprite outside1_the_thief;
	public Sprite room1_the_nomad;
	public Sprite room2_noises_outside;
	public Sprite room3_noises_inside;
	public Sprite room4_the_beggar;
	public Sprite room5_mysterious_wanderer_wood_gambling;
	public Sprite room6_mysterious_wanderer_fur_gambling;
	public Sprite room7_the_scout;
	public Sprite room8_the_wandering_master;
	public Sprite room9_the_sick_man;
	public Sprite arrival1_stranger;
	public Sprite arrival2_family;
	public Sprite arrival3_group;
	public Sprite arrival4_convoy;
	public Sprite arrival5_booming;



	public GameObject eventPopUp;
	/// <summary>
	/// Key of the scene on screen, read by startEvent for that scene's blink flag.
	/// </summary>
	private string activeScene;

	// Use this for initialization
	void Start () {
		// Debug mode shortens the wait to 0.4 to 0.8 minutes, that is 24 to 48 seconds.
		if(GameManager.Instance.debugMode){
			_EVENT_TIME_RANGE[0] = 0.4f;
			_EVENT_TIME_RANGE[1] = 0.8f;
		}
		EventPool.AddRange( new EventsRoom().Room );
		EventsOustide o = new EventsOustide();
		EventPool.AddRange( o.Global );
		EventPool.AddRange( o.Outside );
		// Scale 0 means no scaling, so the first check uses the plain range roll.
		scheduleNextEvent(0);
	}
	
	/// <summary>
	/// Returns null when no event is running.
	/// </summary>
	public EventParam activeEvent () {
		if(eventStack!=null && eventStack.Count>0)
			return eventStack[0];
		return null;
	}

	/// <summary>
	/// Effects run before the popup is rebuilt, so a scene's reward is already in the stores when
	/// button costs are tested.
	/// </summary>
	void loadScene(string name) {
		activeScene = name;
		scenesParam s = activeEvent().scenes[name];
		if(s.onLoad!=null){
			s.onLoad();
		}
		if(s.notification!=null){
			GameManager.Instance.gameScene.notify(GameManager.Instance.getString (s.notification));
		}
		if(s.reward!=null){
			GameManager.Instance.addStoreM(s.reward);
		}
		startStory(s);
	}

	/// <summary>
	/// Rebuilds the popup for the scene. Old text lines and buttons are destroyed. One eventlog
	/// prefab is made per text entry, and one eventBtn prefab per button key, named after that key,
	/// with the key's localized string as its label.
	/// </summary>
	void startStory (scenesParam scene) {
		eventPopUp.SetActive(true);
		LocalText Title = eventPopUp.transform.Find("Child/Title/Text").GetComponent<LocalText>();
		Title.changeText(activeEvent().title);

		eventPopUp.transform.Find("Child/Image").GetComponent<UI2DSprite>().sprite2D = getEventImage(activeEvent().imagefile);

		UITable Story = eventPopUp.transform.Find("Child/descriptions").GetComponent<UITable>();
		Utils.DestroyAllChild(Story.transform);
		foreach(string t in scene.text){
			GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/eventlog"));
			LocalText lt = go.GetComponent<LocalText>();
			lt.changeText(t);
			go.transform.parent = Story.transform;
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = Vector3.zero;
		}
		Story.Reposition();



		UITable Btns = eventPopUp.transform.Find("Child/buttons").GetComponent<UITable>();
		Utils.DestroyAllChild(Btns.transform);
		foreach(string n in scene.buttons.Keys) {
			Buttons btn = scene.buttons[n];
				GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/eventBtn"));
				go.name = n;
				NGUIBtn Nbtn = go.GetComponent<NGUIBtn>();
				
				// A button is disabled when available returns false or any cost exceeds the store;
				// a cost of 10 wood with 6 held disables it.
				bool disable = false;
				if(btn.available!=null)
					if(!btn.available()){
					disable = true;
				}
				if(!disable && btn.cost!=null)
					foreach(string st in btn.cost.Keys){
						float tmpVal = GameManager.Instance.getStore(st);
					if(tmpVal < btn.cost[st]){
						disable = true;
						break;
					}		
				}
				Nbtn.setDisable(disable);
				Nbtn.eventBtn = btn;
				// Keeps the Buttons data and this object on the button so a click can be resolved
				// here.
				Nbtn.target = gameObject;
				UILabel Text = go.GetComponentInChildren<UILabel>();
				Text.text = GameManager.Instance.getString(n);
				go.transform.parent = Btns.transform;
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
			
		}
		Btns.Reposition();




	}

	/// <summary>
	/// Returns null for a name not listed.
	/// </summary>
	Sprite getEventImage (string imagefile) {
		Sprite s = null;
		switch(imagefile){
		case "village1_ruined_traps":
			s = village1_ruined_traps;
			break;
		case "village6_fire":
			s = village6_fire;
			break;
		case "village4_sickness":
			s = village4_sickness;
			break;
		case "village5_epidemic":
			s = village5_epidemic;
			break;
		case "village2_beast_attack":
			s = village2_beast_attack;
			break;
		case "village3_soldier_attack":
			s = village3_soldier_attack;
			break;
		case "outside1_the_thief":
			s = outside1_the_thief;
			break;
		case "room1_the_nomad":
			s = room1_the_nomad;
			break;
		case "room2_noises_outside":
			s = room2_noises_outside;
			break;
		case "room3_noises_inside":
			s = room3_noises_inside;
			break;
		case "room4_the_beggar":
			s = room4_the_beggar;
			break;
		case "room5_mysterious_wanderer_wood_gambling":
			s = room5_mysterious_wanderer_wood_gambling;
			break;
		case "room6_mysterious_wanderer_fur_gambling":
			s = room6_mysterious_wanderer_fur_gambling;
			break;
		case "room7_the_scout":
			s = room7_the_scout;
			break;
		case "room8_the_wandering_master":
			s = room8_the_wandering_master;
			break;
		case "room9_the_sick_man":
			s = room9_the_sick_man;
			break;
		case "arrival1_stranger":
			s = arrival1_stranger;
			break;
		case "arrival2_family":
			s = arrival2_family;
			break;
		case "arrival3_group":
			s = arrival3_group;
			break;
		case "arrival4_convoy":
			s = arrival4_convoy;
			break;
		case "arrival5_booming":
			s = arrival5_booming;
			break;
		}
		return s;
	}

	/// <summary>
	/// Applies startStory's availability and cost test to the existing buttons without rebuilding
	/// them, so it can run after a purchase changes the stores.
	/// </summary>
	void updateStoryBtns() {
		UITable Btns = eventPopUp.transform.Find("Child/buttons").GetComponent<UITable>();
		foreach(Transform t in Btns.transform) {
			NGUIBtn tmpBtn = t.GetComponent<NGUIBtn>();
			Buttons btn = tmpBtn.eventBtn;
			
			bool disable = false;
			if(btn.available!=null)
				if(!btn.available()){
				disable = true;
			}
			if(!disable && btn.cost!=null)
				foreach(string st in btn.cost.Keys){
					float tmpVal = GameManager.Instance.getStore(st);
				if(tmpVal < btn.cost[st]){
					disable = true;
					break;
				}		
			}
			tmpBtn.setDisable(disable);
		}
	}

	void scheduleNextEvent (float scale) {
		// Roll 3 with scale 0.5 gives 1.5 minutes, so triggerEvent runs after 90 seconds.
		float time = Random.Range(_EVENT_TIME_RANGE[0],_EVENT_TIME_RANGE[1]);
		if(scale>0)
			time*=scale;
			
		Invoke("triggerEvent",time*60);
	}

	void triggerEvent () {
		// A new event is drawn only when none is running; otherwise the timer is just renewed.
		if(activeEvent()==null){
			List<EventParam> tmpEvents = new List<EventParam>();
			foreach(EventParam e in EventPool){
				if(e.isAvailable()){
					tmpEvents.Add(e);
				}
			}
			if(tmpEvents.Count==0){
				// With nothing available the next check comes at half the usual wait; returning
				// here avoids scheduling a second timer.
				scheduleNextEvent(0.5f);
				return;
			}else{
				int index = Random.Range(0,tmpEvents.Count);
				startEvent(tmpEvents[index]);
			}
		}
		scheduleNextEvent(0);
	}

	public void startEvent (EventParam e) {
		if(e!=null){
			// Inserting at the front makes the new event active even if another was running.
			eventStack.Insert(0,e);
			loadScene("start");
			if(activeEvent().scenes[activeScene].blink){
				StartCoroutine(blinkTitle());
			}
		}
	}

	/// <summary>
	/// Swaps the title and the localized "*** EVENT ***" text (3 seconds, then 1.5 seconds) until
	/// the label is destroyed or endEvent stops all coroutines; does nothing if the popup is
	/// inactive.
	/// </summary>
	IEnumerator blinkTitle () {
		if(eventPopUp.activeInHierarchy){
			UILabel Title = eventPopUp.transform.Find("Child/Title/Text").GetComponent<UILabel>();
			string title = Title.text;
			while(Title!=null){
				yield return new WaitForSeconds(3);
				if(Title!=null)
					Title.text = GameManager.Instance.getString("*** EVENT ***");
				yield return new WaitForSeconds(1.5f);
				if(Title!=null)
					Title.text = title;
			}
		}
	}

	/// <summary>
	/// Drops the active event, so any event beneath it becomes active again, and stops the title
	/// blinking.
	/// </summary>
	void endEvent () {
		eventStack.RemoveAt(0);
		StopAllCoroutines();
	}

	void eventBtnClick (GameObject g) {
		Buttons b = g.GetComponent<NGUIBtn>().eventBtn;
		// A choice with a cost is not applied here; a confirmation popup lists the goods, and its
		// buy button carries the same Buttons data to eventPopupBuyClick.
		if(b.cost!=null){
			GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/eventBuyPopUp"));
			go.name = "eventBuyPopUp";
			Vector3 tmpPos = go.transform.localPosition;
			go.transform.parent = g.transform.parent.parent;
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = tmpPos;
			NGUITools.MarkParentAsChanged(go);
			UIPopup tmpPop = go.GetComponent<UIPopup>();
			tmpPop.OnYesCallback = eventPopupBuyClick;
			tmpPop.objectdestoy = true;
			NGUIBtn tmpBtn = go.transform.Find("Child/buyBtn").GetComponent<NGUIBtn>();
			tmpBtn.eventBtn = b;
			UILabel tmpTitle = tmpBtn.GetComponentInChildren<UILabel>();
			tmpTitle.text = GameManager.Instance.getString(g.name);
			UITable Items = go.GetComponentInChildren<UITable>();
			int i = 0;
			foreach(KeyValuePair<string,float> kv in b.cost){
				++i;
				// Fills slots good1 to good4 in order, one per cost entry, showing the amount
				// needed and the amount held in brackets.
				GameObject tmpG = Items.transform.Find("good"+i).gameObject;
				tmpG.name = kv.Key;
				tmpG.transform.GetComponent<LocalText>().changeText(kv.Key);
				tmpG.transform.Find("Num").GetComponent<UILabel>().text = kv.Value + "  (" + GameManager.Instance.getStore(kv.Key) + ")";
				tmpG.transform.parent = Items.transform;
				tmpG.transform.localScale = Vector3.one;
				tmpG.transform.localPosition = Vector3.zero;
			}
			// Hides the unused slots; with two cost entries i is 2, so good3 and good4 are hidden.
			for(int j=i; j<4; j++){
				++i;
				Items.transform.Find("good"+i).gameObject.SetActive(false);
			}
			Items.Reposition();

			Transform buyBtnTransform = go.transform.Find("Child/buyBtn");
			Vector3 tmp = buyBtnTransform.localPosition;
			// Buy and cancel buttons sit 80 units below the item table's bottom; the background is
			// 250 plus the table's height.
			tmp.y = Items.transform.localPosition.y -(int)NGUIMath.CalculateRelativeWidgetBounds(Items.transform).size.y-80;
			buyBtnTransform.localPosition = tmp;
			Transform cancelBtnTransform = go.transform.Find("Child/cancelBtn");
			tmp = cancelBtnTransform.localPosition;
			tmp.y = Items.transform.localPosition.y -(int)NGUIMath.CalculateRelativeWidgetBounds(Items.transform).size.y-80;
			cancelBtnTransform.localPosition = tmp;
			UI2DSprite Bg = go.transform.Find("Child/Bg").GetComponent<UI2DSprite>();
			Bg.height = 250 + (int)NGUIMath.CalculateRelativeWidgetBounds(Items.transform).size.y;
		}else{
			if(b.onChoose!=null)
				b.onChoose();
			if(b.reward!=null){
				GameManager.Instance.addStoreM(b.reward);
			}
			if(b.notification!=null){
				GameManager.Instance.gameScene.notify(GameManager.Instance.getString (b.notification));
			}
			if(b.nextScene!=null){
				// An "end" key closes the event whatever other entries hold.
				if(b.nextScene.ContainsKey("end")){
					endEvent();
					eventPopUp.SetActive(false);
					return;
				}
				// Each entry is a threshold and the smallest one above the roll wins: with {a:
				// 0.3, b: 1}, a roll of 0.2 picks a and 0.5 picks b; if no threshold exceeds the
				// roll, no scene loads.
				float dice = Random.value;
				string tmpScene = null;
				foreach(string k in b.nextScene.Keys) {
					float value = b.nextScene[k];
					if(dice < value){
						if(tmpScene==null || value < b.nextScene[tmpScene])
							tmpScene = k;
					}
				}
				if(tmpScene!=null)
					loadScene(tmpScene);
				else Debug.Log("ERROR: no suitable scene found");
			}
		}
	}

	/// <summary>
	/// Checks every cost before charging: if any store is short it returns with nothing spent.
	/// Otherwise it deducts all costs in one addStoreM call with negated amounts and refreshes the
	/// buttons. It then applies the choice as eventBtnClick does for free ones.
	/// </summary>
	void eventPopupBuyClick (GameObject g) {
		Buttons b = g.transform.Find("Child/buyBtn").GetComponent<NGUIBtn>().eventBtn;
		Dictionary<string,float> tmpDic = new Dictionary<string, float>();
		foreach(string k in b.cost.Keys){
			if(GameManager.Instance.getStore(k) < b.cost[k]) return;
			tmpDic[k] = -b.cost[k];
		}
		GameManager.Instance.addStoreM(tmpDic);
		updateStoryBtns();
		if(b.onChoose!=null)
			b.onChoose();
		if(b.reward!=null){
			GameManager.Instance.addStoreM(b.reward);
		}
		if(b.notification!=null){
			GameManager.Instance.gameScene.notify(GameManager.Instance.getString (b.notification));
		}
		if(b.nextScene!=null){
			if(b.nextScene.ContainsKey("end")){
				endEvent();
				eventPopUp.SetActive(false);
				return;
			}
			float dice = Random.value;
			string tmpScene = null;
			foreach(string k in b.nextScene.Keys) {
				float value = b.nextScene[k];
				if(dice < value){
					if(tmpScene==null || value < b.nextScene[tmpScene])
						tmpScene = k;
				}
			}
			if(tmpScene!=null)
				loadScene(tmpScene);
			else Debug.Log("ERROR: no suitable scene found");
		}
	}

}
