/*
 * Runs the dragon screen. It shows power, speed and the dragon herb store, lets the player spend
 * herb to raise power or speed one step at a time up to 10, and starts lift-off. All state lives
 * in GameManager.Instance's game and store tables. init seeds the ship keys once, Start fills the
 * labels and sets the lift-off button, and each upgrade handler refreshes the labels afterwards.
 * The first lift-off shows a confirmation popup whose buttons call liftOff or linger on this
 * object by name, and liftOff loads the Space scene.
 */
using UnityEngine;
using Holoville.HOTween;
public class ShipTap : MonoBehaviour {
	
	/// <summary>
	/// These labels do not follow the data on their own and are rewritten by hand after each
	/// change.
	/// </summary>
	public UILabel powerNum, speedNum, herbNum;
	public CoolingBtn LiftOffBtn;
	
	public Transform dragonView;
	
	/// <summary>
	/// Handed to the lift-off button as its cooldown in Start.
	/// </summary>
	public static float LIFTOFF_COOLDOWN = 120;
	public static int BASE_BULLET_POWER = 0;
	public static int BASE_SPEED = 0;
	/// <summary>
	/// One herb is spent per step of power or speed.
	/// </summary>
	public static int HERB_PER_BULLET_POWER = 1;
	public static int HERB_PER_SPEED = 1;
	// Use this for initialization
	void Start () {
		powerNum.text = GameManager.Instance.getGame("power").ToString();
		speedNum.text = GameManager.Instance.getGame("speed").ToString();
		herbNum.text = ((int)GameManager.Instance.getStore("dragon herb")).ToString();
		LiftOffBtn.cooltime = LIFTOFF_COOLDOWN;
		
		//Debug
		if(GameManager.Instance.debugMode)
		{
			GameManager.Instance.addGame("power",1);
		}
		//Check
		if(GameManager.Instance.getGame("power") <= 0 && GameManager.Instance.getGame("speed") <= 0)
		{
			LiftOffBtn.setDisable(true);
		}
		//First Time Player Open Space View
		if(!GameManager.Instance.game.ContainsKey("seenDragonCave")) 
		{
			GameManager.Instance.gameScene.notify(GameManager.Instance.getString("somewhere above the debris cloud, the wanderer dragon hovers. been on this rock too long."));
			GameManager.Instance.game.Add("seenDragonCave",1);
		}
	}
	
	/// <summary>
	/// The ship keys are seeded only when spaceShip is missing, so repeated calls keep upgraded
	/// values. With both bases at 0, a new ship starts at power 0 and speed 0.
	/// </summary>
	public static void init() 
	{
		if(!GameManager.Instance.game.ContainsKey("spaceShip")) 
		{
		
			GameManager.Instance.addGame("spaceShip",1);
			GameManager.Instance.addGame("power",BASE_BULLET_POWER);
			GameManager.Instance.addGame("speed",BASE_SPEED);
			
		}
	}
	void updatedragonhub() {
		herbNum.text = ((int)GameManager.Instance.getStore("dragon herb")).ToString();
	}
	//==[SHIP]=================================================================
	void upgradePower(GameObject btn) {
		// The >9 test caps power at 10: at 9 the upgrade goes through to 10, and at 10 it is
		// refused.
		if(GameManager.Instance.getGame("power")>9) {
			GameManager.Instance.gameScene.notify(GameManager.Instance.getString("max 10 is allowed"));
			return;
		}
		// Checked before anything is deducted, so a refused upgrade changes nothing.
		if(GameManager.Instance.getStore("dragon herb") < HERB_PER_BULLET_POWER) {
			GameManager.Instance.gameScene.notify(GameManager.Instance.getString("not enough dragon herb"));
			return;
		}
		GameManager.Instance.addStore("dragon herb", -HERB_PER_BULLET_POWER);
		GameManager.Instance.addGame("power", 1);
		// After the increment power is at least 1, which enables the button again if Start
		// disabled it.
		if(GameManager.Instance.getGame("power")>0) {
			LiftOffBtn.setDisable(false);
		}
		powerNum.text = GameManager.Instance.getGame("power").ToString();
		herbNum.text = ((int)GameManager.Instance.getStore("dragon herb")).ToString();
	}
	
	//==[Ship View]=========
	void clickDragonView(GameObject g)
	{
		Vector3 p = dragonView.localPosition;
		// Toggles between two heights using 1000 as the dividing line: above it the view moves to
		// 518, otherwise to 1350, tweened over half a second.
		if( p.y>1000) p.y = 518; else p.y = 1350;
		HOTween.To(dragonView,0.5f, new TweenParms().Prop("localPosition",p));
	}
	//==[Space]==================================================================
	void upgradeSpeed(GameObject btn) {
		if(GameManager.Instance.getGame("speed")>9) {
			GameManager.Instance.gameScene.notify(GameManager.Instance.getString("max 10 is allowed"));
			return;
		}
		if(GameManager.Instance.getStore("dragon herb") < HERB_PER_SPEED) {
			GameManager.Instance.gameScene.notify(GameManager.Instance.getString("not enough dragon herb"));
			return;
		}
		GameManager.Instance.addStore("dragon herb", -HERB_PER_SPEED);
		GameManager.Instance.addGame("speed", 1);
		if(GameManager.Instance.getGame("speed")>0) {
			LiftOffBtn.setDisable(false);
		}
		speedNum.text = GameManager.Instance.getGame("speed").ToString();
		herbNum.text = ((int)GameManager.Instance.getStore("dragon herb")).ToString();

	}
	
	void checkLiftOff(GameObject btn) {
		// Only the first lift-off builds the confirmation popup. Later presses go straight to
		// liftOff with null.
		if(!GameManager.Instance.game.ContainsKey("seenWarning")) {
			GameObject obj = (GameObject)Instantiate(Resources.Load("Prefabs/questionPopUp"));
			// The local position is saved before reparenting under the main camera and then
			// restored.
			Vector3 pos = obj.transform.localPosition;
			obj.name = "questionPopUp";
			obj.transform.parent = Camera.main.transform;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = pos;
			
			LocalText title = obj.transform.Find("Child/Title").GetComponent<LocalText>();
			title.changeText("Ready to Leave?");
			
			//Add New EventLog
			UITable eventDes = obj.transform.Find("Child/descriptions").GetComponent<UITable>();
			GameObject eventLog = (GameObject)Instantiate(Resources.Load("Prefabs/eventlog"));
			LocalText eventLogLabel = eventLog.GetComponent<LocalText>();
			eventLogLabel.changeText("time to get out of this place. won't be coming back.");
			eventLog.transform.parent = eventDes.transform;
			eventLog.transform.localScale = Vector3.one;
			eventLog.transform.localPosition = Vector3.zero;
			eventDes.Reposition();
			// Measured after Reposition so the height includes the newly added event text.
			int height = (int)(NGUIMath.CalculateRelativeWidgetBounds(eventDes.transform).size.y);
		
			UITable linkTable = obj.transform.Find("Child/buttons").GetComponent<UITable>();
			Vector3 linkTablePos = linkTable.transform.localPosition;
			// Places the button row below the text: with text 60 units tall, y = 260-60 = 200.
			linkTablePos.y = 260-height;
			linkTable.transform.localPosition = linkTablePos;
			
			//New Butotn
			GameObject eventBtn = (GameObject)Instantiate(Resources.Load("Prefabs/eventBtn"));
			eventBtn.name = "fly";
			
			NGUIBtn eventBtnScript = eventBtn.GetComponent<NGUIBtn>();
			// target and message name the method on this object that the button will call, here
			// liftOff. The second button routes to linger the same way.
			eventBtnScript.target = gameObject;
			eventBtnScript.message = "liftOff";
			UILabel btnLabel = eventBtn.GetComponentInChildren<UILabel>();
			btnLabel.text = GameManager.Instance.getString("lift off");
			eventBtn.transform.parent = linkTable.transform;
			eventBtn.transform.localScale = Vector3.one;
			eventBtn.transform.localPosition = Vector3.zero;
			
			//New Button 2
			GameObject linkBtn = (GameObject)Instantiate(Resources.Load("Prefabs/eventBtn"));
			linkBtn.name = "wait";
			
			NGUIBtn linkBtnScript = linkBtn.GetComponent<NGUIBtn>();
			linkBtnScript.target = gameObject;
			linkBtnScript.message = "linger";
			UILabel otherBtnLabel = linkBtn.GetComponentInChildren<UILabel>();
			otherBtnLabel.text = GameManager.Instance.getString("linger");
			linkBtn.transform.parent = linkTable.transform;
			linkBtn.transform.localScale = Vector3.one;
			linkBtn.transform.localPosition = Vector3.zero;
			
			linkTable.Reposition();
			//Resize the BG
			UI2DSprite bg = obj.transform.Find("Child/Bg").GetComponent<UI2DSprite>();
			// The background covers the text height, the button-table height and 200 more: for
			// example 60 + 40 + 200 = 300.
			bg.height = height + (int)(NGUIMath.CalculateRelativeWidgetBounds(linkTable.transform).size.y) + 200;
			// Setting the flag here means the popup is never built again.
			GameManager.Instance.game.Add("seenWarning",1);
			
			//==Platform Achievment
			GameManager.Instance.ToMobileNative("achieve","5");
			GameManager.Instance.showAchievmentPopup("a dark dragon fly again.");
			
			
		} else {
			liftOff(null);
		}
		
	}
	void liftOff(GameObject g) {
		// The buttons sit under Child/buttons in the popup, so a button's great-grandparent is the
		// popup root. A null g means no popup was shown, so nothing is destroyed.
		if(g!=null) Destroy(g.transform.parent.parent.parent.gameObject);
		GameManager.Instance.activeModule = ActiveModule.Space;
		// Sets three progress values to 1 before the Space scene loads.
		GameManager.Instance.light_progress =  GameManager.Instance.wood_progress = GameManager.Instance.trap_progress = 1;
		Application.LoadLevel("Space");
	}
	void linger(GameObject g ) {
		// Clears the cooldown and closes the popup. seenWarning is already set, so the next press
		// lifts off directly.
		LiftOffBtn.clearCooldown();
		Destroy(g.transform.parent.parent.parent.gameObject);
	}
}
