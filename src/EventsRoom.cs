/*
 * Builds the fixed list of room events that Room exposes. There are nine EventParam entries, and
 * each has a title, an image file name, an isAvailable predicate and a dictionary of scenesParam
 * objects keyed by name. Scenes carry text lines, an optional notification and blink flag, an
 * optional flat reward or onLoad callback, and a dictionary of Buttons keyed by label. Buttons
 * hold costs, rewards, an available predicate, an onChoose callback and a nextScene map whose keys
 * name other scenes of the same event or "end". Predicates and callbacks reach
 * GameManager.Instance only when they are invoked, not when they are built; the exception is the
 * compass button, whose callback target is fixed during construction. The constructor itself
 * changes no game state.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Its only behaviour is the constructor. Each new instance builds fresh EventParam, scenesParam
/// and Buttons objects, so instances share no event data, although all their callbacks act on the
/// single GameManager.Instance.
/// </summary>
public class EventsRoom {
		/// <summary>
		/// Assigned only at the very end of the constructor. It holds the nine events in build
		/// order: nomad, outside noises, store-room noises, beggar, wood wanderer, fur wanderer,
		/// scout, master and sick man.
		/// </summary>
		public List<EventParam> Room;

		public EventsRoom() {
			// Events are gathered locally and published to Room only after all of them are added,
			// so a constructor that throws, for example on a duplicate Dictionary.Add key, leaves
			// Room unset.
			List<EventParam> allEvents = new List<EventParam>();


			// Every event below is built in the same order: create the EventParam, set title,
			// imagefile and isAvailable, fill a scene dictionary that includes a "start" scene,
			// then add the event to allEvents.
			EventParam generaltrader = new EventParam ();
			generaltrader.title = "The Nomad";
			generaltrader.imagefile = "room1_the_nomad";
			// Every event in this file requires the Fabricator module. This one also needs fur
			// strictly above zero, unlike the beggar and fur wanderer, which only check that a fur
			// key exists in stores; a stored fur value of 0 passes their check but not this one.
			generaltrader.isAvailable = delegate {
				return GameManager.Instance.activeModule == Modules.Fabricator && GameManager.Instance.getStore ("fur") > 0;
			};

			// Dictionary.Add throws on a repeated key, so scene keys within one event, and button
			// labels within one scene, must each be unique.
			Dictionary<string, scenesParam> generaltraderScene = new Dictionary<string, scenesParam>();
			scenesParam start = new scenesParam();
			start.text = new string[] {"a nomad shuffles into view, laden with makeshift bags bound with rough twine.", "won't say from where he came, but it's clear that he's not staying."};
			start.notification = "a nomad arrives, looking to trade";
			start.blink = true;
			// The four buy buttons set cost and reward but no nextScene. Only "say goodbye" names
			// a next scene, "end", which is not a key of this event's scene dictionary.
			Dictionary<string, Buttons> buttons = new Dictionary<string, Buttons>();
			Buttons buyscalesButton = new Buttons();
			// Prices in fur for one unit each: scales 100, teeth 200, bait 5. So a tooth costs
			// twice a scale, and 20 baits equal one scale.
			buyscalesButton.cost = new Dictionary<string, float>() {{"fur", 100}};
			buyscalesButton.reward = new Dictionary<string, float>() {{"scales", 1}};
			buttons.Add("buy scales", buyscalesButton);
			Buttons buyteethButton = new Buttons();
			buyteethButton.cost = new Dictionary<string, float>() {{"fur", 200}};
			buyteethButton.reward = new Dictionary<string, float>() {{"teeth", 1}};
			buttons.Add("buy teeth", buyteethButton);
			Buttons buybaitButton = new Buttons();
			buybaitButton.cost = new Dictionary<string, float>() {{"fur", 5}};
			buybaitButton.reward = new Dictionary<string, float>() {{"bait", 1}};
			buybaitButton.notification = "traps are more effective with bait.";
			buttons.Add("buy bait", buybaitButton);
			Buttons buycompassButton = new Buttons();
			// Hides the button once at least one compass is stored. The 300 fur, 15 scales and 5
			// teeth price therefore applies only while the compass count is below 1.
			buycompassButton.available = delegate {
				return GameManager.Instance.getStore("compass") < 1;
			};
			buycompassButton.cost = new Dictionary<string, float>() {{"fur", 300}, {"scales",15}, {"teeth", 5}};
			buycompassButton.reward = new Dictionary<string, float>() {{"compass", 1}};
			buycompassButton.notification = "the old compass is dented and dusty, but it looks to work.";
		  // A method group, evaluated when the constructor runs. gameScene must already be set at
		  // that point, and the delegate keeps that instance even if gameScene is replaced later.
		  buycompassButton.onChoose = GameManager.Instance.gameScene.openPath;
			buttons.Add("buy compass", buycompassButton);
			Buttons sayGoodbyeButton = new Buttons();
			sayGoodbyeButton.nextScene = new Dictionary<string, float>() {{"end", 1}};
			buttons.Add("say goodbye", sayGoodbyeButton);
			start.buttons = buttons;
			generaltraderScene.Add("start", start);

			generaltrader.scenes = generaltraderScene;
			allEvents.Add (generaltrader);

			// Noises Outside
			EventParam noises = new EventParam ();
			noises.title = "Noises";
			noises.imagefile = "room2_noises_outside";
			// ContainsKey is true as soon as a wood entry exists, even when its value is 0. This
			// event and the other two wood-keyed events can therefore appear with an empty wood
			// store.
			noises.isAvailable = delegate {
				return GameManager.Instance.activeModule == Modules.Fabricator && GameManager.Instance.stores.ContainsKey("wood");
			};
			
			Dictionary<string, scenesParam> noisesScene = new Dictionary<string, scenesParam>();
			scenesParam noisesStart = new scenesParam();
			noisesStart.text = new string[] {"through the walls, shuffling noises can be heard.", "can't tell what they're up to."};
			noisesStart.notification = "strange noises can be heard through the walls";
			noisesStart.blink = true;
			Dictionary<string, Buttons> noisesButtons = new Dictionary<string, Buttons>();
			Buttons noisesinvestigateButton = new Buttons();
			// Keys "stuff" and "nothing" must match scene keys added below. As in every multi-key
			// nextScene map in this file, the values ascend and end at 1.
			noisesinvestigateButton.nextScene = new Dictionary<string, float>() {{"stuff", 0.3f}, {"nothing", 1f}};
			noisesButtons.Add("investigate", noisesinvestigateButton);
			Buttons noisesignoreButton = new Buttons();
			noisesignoreButton.nextScene = new Dictionary<string, float>() {{"end", 1f}};
			noisesButtons.Add("ignore them", noisesignoreButton);
			
			noisesStart.buttons = noisesButtons;
			
			noisesScene.Add("start", noisesStart);
			
			scenesParam noises_out_end = new scenesParam();
			noises_out_end.text = new string[] {"vague shapes move, just out of sight.", "the sounds stop."};
			Dictionary<string, Buttons> noises_out_end_buttons = new Dictionary<string, Buttons>();
			Buttons noises_out_end_buttons_end = new Buttons();
			noises_out_end_buttons_end.nextScene = new Dictionary<string, float>() {{"end", 1f}};
			noises_out_end_buttons.Add("go back inside", noises_out_end_buttons_end);
			noises_out_end.buttons = noises_out_end_buttons;
			noisesScene.Add("nothing", noises_out_end);
			
			scenesParam noisesStuff = new scenesParam();
			// A flat reward of 100 wood and 10 fur, independent of current stores, unlike the
			// store-room scenes, which compute amounts in onLoad.
			noisesStuff.reward = new Dictionary<string,float>() {{"wood", 100}, {"fur", 10}};
			noisesStuff.text = new string[] {"a bundle of sticks lies just beyond the threshold, wrapped in coarse furs.", "the night is silent."};
			Dictionary<string, Buttons> noisesOutButtons = new Dictionary<string, Buttons>();
			Buttons noisesBack = new Buttons();
			noisesBack.nextScene = new Dictionary<string, float>() {{"end", 1f}};
			noisesOutButtons.Add("go back inside", noisesBack);
			
			noisesStuff.buttons = noisesOutButtons;
			
			noisesScene.Add("stuff",noisesStuff);
			
			noises.scenes = noisesScene;
			allEvents.Add (noises);
			
			// Noises Inside
			EventParam noisesInside = new EventParam ();
			noisesInside.title = "Noises";
			noisesInside.imagefile = "room3_noises_inside";
			noisesInside.isAvailable = delegate {
				return GameManager.Instance.activeModule == Modules.Fabricator && GameManager.Instance.stores.ContainsKey("wood");
			};
			
			Dictionary<string, scenesParam> noisesInsideScene = new Dictionary<string, scenesParam>();
			scenesParam noisesInsideStart = new scenesParam();
			// Shares the isAvailable condition of the outside-noises event but uses different
			// scenes and a different image.
			noisesInsideStart.text = new string[] {"scratching noises can be heard from the store room.", "something's in there."};
			noisesInsideStart.notification = "something's in the store room";
			noisesInsideStart.blink = true;
			Dictionary<string, Buttons> noisesInsideButtons = new Dictionary<string, Buttons>();
			Buttons insideScalesButton = new Buttons();
			// Routes to "scales", "teeth" or "cloth". The onLoad callbacks of those three scenes
			// differ only in which store they credit.
			insideScalesButton.nextScene = new Dictionary<string, float>() {{"scales", 0.5f}, {"teeth", 0.8f}, {"cloth", 1f}};
			noisesInsideButtons.Add("investigate", insideScalesButton);
			Buttons noisesInsideIgnoreButton = new Buttons();
			noisesInsideIgnoreButton.nextScene = new Dictionary<string, float>() {{"end", 1f}};
			noisesInsideButtons.Add("ignore them", noisesInsideIgnoreButton);
			noisesInsideStart.buttons = noisesInsideButtons;
			noisesInsideScene.Add("start", noisesInsideStart);
			
			scenesParam inside_scales = new scenesParam();
			// Takes a tenth of the current wood and credits a fifth of that tenth as scales, with
			// no rounding. Example: 250 wood gives availableWood 25, so wood changes by -25 and
			// scales by +5. With 40 wood, the changes are -4 wood and +0.8 scales.
			inside_scales.onLoad = delegate {
				float availableWood = GameManager.Instance.getStore("wood");
				availableWood *= 0.1f;
				// With 0 wood the tenth is 0, so 1 wood is charged instead and scalesFound becomes
				// 1 / 5 = 0.2.
				if (availableWood == 0) {
					availableWood = 1;
				}
				float scalesFound = availableWood / 5;
				if (scalesFound == 0) {
					scalesFound = 1;
				}
				// Both changes go to addStoreM in one dictionary, and the wood entry is negative,
				// so the wood removal and the scales credit travel in the same call.
				GameManager.Instance.addStoreM(new Dictionary<string, float> {{"wood", -availableWood}, {"scales", scalesFound}});
			};
			inside_scales.text = new string[] {"some wood is missing.", "the ground is littered with small scales"};
			Dictionary<string, Buttons> inside_scales_buttons = new Dictionary<string, Buttons>();
			Buttons inside_scales_buttons_leave = new Buttons();
			inside_scales_buttons_leave.nextScene = new Dictionary<string, float> () {{"end", 1f}};
			inside_scales_buttons.Add("leave", inside_scales_buttons_leave);
			inside_scales.buttons = inside_scales_buttons;
			noisesInsideScene.Add("scales", inside_scales);
			
			scenesParam inside_teeth = new scenesParam();
			// Same formula as the scales scene but credits teeth. Example: 120 wood gives -12 wood
			// and +2.4 teeth.
			inside_teeth.onLoad = delegate {
				float availableWood = GameManager.Instance.getStore("wood");
				availableWood *= 0.1f;
				if (availableWood == 0) {
					availableWood = 1;
				}
				float teethFound = availableWood / 5;
				if (teethFound == 0) {
					teethFound = 1;
				}
				GameManager.Instance.addStoreM(new Dictionary<string, float> {{"wood", -availableWood}, {"teeth", teethFound}});
			};
			inside_teeth.text = new string[] {"some wood is missing.", "the ground is littered with small teeth"};
			Dictionary<string, Buttons> inside_teeth_buttons = new Dictionary<string, Buttons>();
			Buttons inside_teeth_buttons_leave = new Buttons();
			inside_teeth_buttons_leave.nextScene = new Dictionary<string, float> () {{"end", 1f}};
			inside_teeth_buttons.Add("leave", inside_teeth_buttons_leave);
			inside_teeth.buttons = inside_teeth_buttons;
			noisesInsideScene.Add("teeth", inside_teeth);
			
			scenesParam inside_cloth = new scenesParam();
			// Same formula again, crediting cloth. Example: 0 wood is charged 1 wood and gains 0.2
			// cloth.
			inside_cloth.onLoad = delegate {
				float availableWood = GameManager.Instance.getStore("wood");
				availableWood *= 0.1f;
				if (availableWood == 0) {
					availableWood = 1;
				}
				float clothFound = availableWood / 5;
				if (clothFound == 0) {
					clothFound = 1;
				}
				GameManager.Instance.addStoreM(new Dictionary<string, float> {{"wood", -availableWood}, {"cloth", clothFound}});
			};
			inside_cloth.text = new string[] {"some wood is missing.", "the ground is littered with scraps of cloth"};
			Dictionary<string, Buttons> inside_cloth_buttons = new Dictionary<string, Buttons>();
			Buttons inside_cloth_buttons_leave = new Buttons();
			inside_cloth_buttons_leave.nextScene = new Dictionary<string, float> () {{"end", 1f}};
			inside_cloth_buttons.Add("leave", inside_cloth_buttons_leave);
			inside_cloth.buttons = inside_cloth_buttons;
			noisesInsideScene.Add("cloth", inside_cloth);
			
			noisesInside.scenes = noisesInsideScene;
			allEvents.Add (noisesInside);
			
			// The Beggar
			EventParam beggar = new EventParam ();
			beggar.title = "The Beggar";
			beggar.imagefile = "room4_the_beggar";
			beggar.isAvailable = delegate {
				// Checks only that a fur key exists, so the start scene can offer both gifts even
				// when stored fur is below 50.
				return GameManager.Instance.activeModule == Modules.Fabricator && GameManager.Instance.stores.ContainsKey("fur");
			};
			
			Dictionary<string, scenesParam> beggarScene = new Dictionary<string, scenesParam>();
		
			scenesParam beggarStart = new scenesParam();
			beggarStart.text = new string[] {"a beggar arrives.", "asks for any spare furs to keep him warm at night."};
			beggarStart.notification = "a beggar arrives";
			beggarStart.blink = true;
			Dictionary<string, Buttons> beggarButtons = new Dictionary<string, Buttons>();
			Buttons beggar50sButton = new Buttons();
			// The 50 and 100 fur gifts differ only in cost. Both use the same nextScene map, and
			// each target scene grants a flat 20 units of one item.
			beggar50sButton.cost = new Dictionary<string, float>() {{"fur", 50}};
			beggar50sButton.nextScene = new Dictionary<string, float>() {{"scales", 0.5f}, {"teeth", 0.8f}, {"cloth", 1f}};
			beggarButtons.Add("give 50", beggar50sButton);
			Buttons beggar100sButton = new Buttons();
			beggar100sButton.cost = new Dictionary<string, float>() {{"fur", 100}};
			beggar100sButton.nextScene = new Dictionary<string, float>() {{"scales", 0.5f}, {"teeth", 0.8f}, {"cloth", 1f}};
			beggarButtons.Add("give 100", beggar100sButton);
			Buttons beggarturnawayButton = new Buttons();
			beggarturnawayButton.nextScene = new Dictionary<string, float>() {{"end", 1f}};
			beggarButtons.Add("turn him away", beggarturnawayButton);
			
			beggarStart.buttons = beggarButtons;
		
			beggarScene.Add("start", beggarStart);
			
			scenesParam beggar_scales = new scenesParam();
			// A flat reward field, not an onLoad callback, so the amount does not depend on how
			// much fur was given.
			beggar_scales.reward = new Dictionary<string,float>() {{"scales", 20}};
			beggar_scales.text = new string[] {"the beggar expresses his thanks.", "leaves a pile of small scales behind."};
			Dictionary<string, Buttons> beggar_scales_buttons = new Dictionary<string, Buttons>();
			Buttons beggar_scales_buttons_goodbye = new Buttons();
			beggar_scales_buttons_goodbye.nextScene = new Dictionary<string, float> () {{"end", 1f}};
			beggar_scales_buttons.Add("say goodbye", beggar_scales_buttons_goodbye);
			beggar_scales.buttons = beggar_scales_buttons;
			beggarScene.Add("scales", beggar_scales);
			
			scenesParam beggar_teeth = new scenesParam();
			beggar_teeth.reward = new Dictionary<string,float>() {{"teeth", 20}};
			beggar_teeth.text = new string[] {"the beggar expresses his thanks.", "leaves a pile of small teeth behind."};
			Dictionary<string, Buttons> beggar_teeth_buttons = new Dictionary<string, Buttons>();
			Buttons beggar_teeth_buttons_goodbye = new Buttons();
			beggar_teeth_buttons_goodbye.nextScene = new Dictionary<string, float> () {{"end", 1f}};
			beggar_teeth_buttons.Add("say goodbye", beggar_teeth_buttons_goodbye);
			beggar_teeth.buttons = beggar_teeth_buttons;
			beggarScene.Add("teeth", beggar_teeth);
			
			scenesParam beggar_cloth = new scenesParam();
			beggar_cloth.reward = new Dictionary<string,float>() {{"cloth", 20}};
			beggar_cloth.text = new string[] {"the beggar expresses his thanks.", "leaves some scraps of cloth behind."};
			Dictionary<string, Buttons> beggar_cloth_buttons = new Dictionary<string, Buttons>();
			Buttons beggar_cloth_buttons_goodbye = new Buttons();
			beggar_cloth_buttons_goodbye.nextScene = new Dictionary<string, float> () {{"end", 1f}};
			beggar_cloth_buttons.Add("say goodbye", beggar_cloth_buttons_goodbye);
			beggar_cloth.buttons = beggar_cloth_buttons;
			beggarScene.Add("cloth", beggar_cloth);
			
			beggar.scenes = beggarScene;
			allEvents.Add (beggar);
			
			// Mysterious Wanderer wood gambling
			EventParam woodGambler = new EventParam ();
			woodGambler.title = "The Mysterious Wanderer";
			woodGambler.imagefile = "room5_mysterious_wanderer_wood_gambling";
			woodGambler.isAvailable = delegate {
				return GameManager.Instance.activeModule == Modules.Fabricator && GameManager.Instance.stores.ContainsKey("wood");
			};
			
			Dictionary<string, scenesParam> woodGamblerScene = new Dictionary<string, scenesParam>();
			
			scenesParam woodGamblerStart = new scenesParam();
			// This event and the fur wanderer share a title but have separate images, availability
			// keys and scene dictionaries.
			woodGamblerStart.text = new string[] {"a wanderer arrives with an empty cart. says if he leaves with wood, he'll be back with more.", "builder's not sure he's to be trusted."};
			woodGamblerStart.notification = "a mysterious wanderer arrives";
			woodGamblerStart.blink = true;
			Dictionary<string, Buttons> woodGamblerButtons = new Dictionary<string, Buttons>();
			Buttons woodgamblerWood100Button = new Buttons();
			// The button carries the 100 wood cost. The chance of a return is rolled later, in the
			// onLoad of scene "100wood", not on the button.
			woodgamblerWood100Button.cost = new Dictionary<string, float>() {{"wood", 100}};
			woodgamblerWood100Button.nextScene = new Dictionary<string, float>() {{"100wood", 1}};
			woodGamblerButtons.Add("give 100", woodgamblerWood100Button);
			Buttons woodgamblerWood500Button = new Buttons();
			woodgamblerWood500Button.cost = new Dictionary<string, float>() {{"wood", 500}};
			woodgamblerWood500Button.nextScene = new Dictionary<string, float>() {{"500wood", 1}};
			woodGamblerButtons.Add("give 500", woodgamblerWood500Button);
			Buttons woodgamblerTurnawayButton = new Buttons();
			woodgamblerTurnawayButton.nextScene = new Dictionary<string, float>() {{"end", 1f}};
			woodGamblerButtons.Add("turn him away", woodgamblerTurnawayButton);
			
			woodGamblerStart.buttons = woodGamblerButtons;
			
			woodGamblerScene.Add("start", woodGamblerStart);
			
			scenesParam woodgambler_100wood = new scenesParam();
			woodgambler_100wood.onLoad = delegate {
				// Random resolves to UnityEngine.Random, since only UnityEngine and
				// System.Collections.Generic are imported. Random.value lies in [0, 1], so this
				// branch runs about half the time. Expected return: 0.5 × 300 = 150 wood for 100
				// given.
				if (Random.value < 0.5f) {
					// Timer.Start receives 60, false and the callback. GameManager.Instance runs
					// the returned routine with StartCoroutine, so the wood is added and the
					// notice shown later, while the scene itself proceeds at once. On the failing
					// roll nothing is scheduled, and the scene text is the same either way.
					GameManager.Instance.StartCoroutine(Timer.Start(60, false, delegate {
						GameManager.Instance.addStore("wood", 300);
						// The return message passes through getString before notify, whereas the
						// scene texts and notifications in this file are assigned as plain
						// literals.
						GameManager.Instance.gameScene.notify(GameManager.Instance.getString("the mysterious wanderer returns, cart piled high with wood."));
					}));
				}
			};
			woodgambler_100wood.text = new string[] {"the wanderer leaves, cart loaded with wood"};
			Dictionary<string, Buttons> woodgambler_100wood_buttons = new Dictionary<string, Buttons>();
			Buttons woodgambler_100wood_buttons_goodbye = new Buttons();
			woodgambler_100wood_buttons_goodbye.nextScene = new Dictionary<string, float> () {{"end", 1f}};
			woodgambler_100wood_buttons.Add("say goodbye", woodgambler_100wood_buttons_goodbye);
			woodgambler_100wood.buttons = woodgambler_100wood_buttons;
			woodGamblerScene.Add("100wood", woodgambler_100wood);
			
			scenesParam woodgambler_500wood = new scenesParam();
			woodgambler_500wood.onLoad = delegate {
				// About a 30 percent chance of a 1500-wood return. Expected value is 0.3 × 1500 =
				// 450 wood for 500 given, compared with 150 for 100 in the smaller bet.
				if (Random.value < 0.3f) {
					GameManager.Instance.StartCoroutine(Timer.Start(60, false, delegate {
						GameManager.Instance.addStore("wood", 1500);
						GameManager.Instance.gameScene.notify(GameManager.Instance.getString("the mysterious wanderer returns, cart piled high with wood."));
					}));
				}
			};
			woodgambler_500wood.text = new string[] {"the wanderer leaves, cart loaded with wood"};
			Dictionary<string, Buttons> woodgambler_500wood_buttons = new Dictionary<string, Buttons>();
			Buttons woodgambler_500wood_buttons_goodbye = new Buttons();
			woodgambler_500wood_buttons_goodbye.nextScene = new Dictionary<string, float> () {{"end", 1f}};
			woodgambler_500wood_buttons.Add("say goodbye", woodgambler_500wood_buttons_goodbye);
			woodgambler_500wood.buttons = woodgambler_500wood_buttons;
			woodGamblerScene.Add("500wood", woodgambler_500wood);
			
			woodGambler.scenes = woodGamblerScene;
			allEvents.Add (woodGambler);
			
			// Mysterious Wanderer fur gambling
			EventParam furGambler = new EventParam ();
			furGambler.title = "The Mysterious Wanderer";
			furGambler.imagefile = "room6_mysterious_wanderer_fur_gambling";
			furGambler.isAvailable = delegate {
				// Mirrors the wood wanderer with fur as the currency. Availability checks only for
				// a fur key, not its amount.
				return GameManager.Instance.activeModule == Modules.Fabricator && GameManager.Instance.stores.ContainsKey("fur");
			};
			
			Dictionary<string, scenesParam> furGamblerScene = new Dictionary<string, scenesParam>();
			
			scenesParam furGamblerStart = new scenesParam();
			furGamblerStart.text = new string[] {"a wanderer arrives with an empty cart. says if she leaves with furs, she'll be back with more.", "builder's not sure she's to be trusted."};
			furGamblerStart.notification = "a mysterious wanderer arrives";
			furGamblerStart.blink = true;
			Dictionary<string, Buttons> furGamblerButtons = new Dictionary<string, Buttons>();
			Buttons furgamblerFur100Button = new Buttons();
			furgamblerFur100Button.cost = new Dictionary<string, float>() {{"fur", 100}};
			furgamblerFur100Button.nextScene = new Dictionary<string, float>() {{"100fur", 1}};
			furGamblerButtons.Add("give 100", furgamblerFur100Button);
			Buttons furgamblerFur500Button = new Buttons();
			furgamblerFur500Button.cost = new Dictionary<string, float>() {{"fur", 500}};
			furgamblerFur500Button.nextScene = new Dictionary<string, float>() {{"500fur", 1}};
			furGamblerButtons.Add("give 500", furgamblerFur500Button);
			Buttons furgamblerTurnawayButton = new Buttons();
			furgamblerTurnawayButton.nextScene = new Dictionary<string, float>() {{"end", 1f}};
			furGamblerButtons.Add("turn her away", furgamblerTurnawayButton);
			
			furGamblerStart.buttons = furGamblerButtons;
			
			furGamblerScene.Add("start", furGamblerStart);
			
			scenesParam furgambler_100fur = new scenesParam();
			furgambler_100fur.onLoad = delegate {
				// About half the time, 300 fur arrives after the same timer as the wood
				// wanderer's.
				if (Random.value < 0.5f) {
					GameManager.Instance.StartCoroutine(Timer.Start(60, false, delegate {
						GameManager.Instance.addStore("fur", 300);
						GameManager.Instance.gameScene.notify(GameManager.Instance.getString("the mysterious wanderer returns, cart piled high with furs."));
					}));
				}
			};
			furgambler_100fur.text = new string[] {"the wanderer leaves, cart loaded with furs"};
			Dictionary<string, Buttons> furgambler_100fur_buttons = new Dictionary<string, Buttons>();
			Buttons furgambler_100fur_buttons_goodbye = new Buttons();
			furgambler_100fur_buttons_goodbye.nextScene = new Dictionary<string, float> () {{"end", 1f}};
			furgambler_100fur_buttons.Add("say goodbye", furgambler_100fur_buttons_goodbye);
			furgambler_100fur.buttons = furgambler_100fur_buttons;
			furGamblerScene.Add("100fur", furgambler_100fur);
			
			scenesParam furgambler_500fur = new scenesParam();
			furgambler_500fur.onLoad = delegate {
				// About 30 percent of the time, 1500 fur arrives after the timer, with the same
				// 450-for-500 expected return as the wood bet.
				if (Random.value < 0.3f) {
					GameManager.Instance.StartCoroutine(Timer.Start(60, false, delegate {
						GameManager.Instance.addStore("fur", 1500);
						GameManager.Instance.gameScene.notify(GameManager.Instance.getString("the mysterious wanderer returns, cart piled high with furs."));
					}));
				}
			};
			furgambler_500fur.text = new string[] {"the wanderer leaves, cart loaded with furs"};
			Dictionary<string, Buttons> furgambler_500fur_buttons = new Dictionary<string, Buttons>();
			Buttons furgambler_500fur_buttons_goodbye = new Buttons();
			furgambler_500fur_buttons_goodbye.nextScene = new Dictionary<string, float> () {{"end", 1f}};
			furgambler_500fur_buttons.Add("say goodbye", furgambler_500fur_buttons_goodbye);
			furgambler_500fur.buttons = furgambler_500fur_buttons;
			furGamblerScene.Add("500fur", furgambler_500fur);
			
			furGambler.scenes = furGamblerScene;
			allEvents.Add (furGambler);
		    
		    EventParam TheScout = new EventParam ();
		    TheScout.title = "The Scout";
        TheScout.imagefile = "room7_the_scout";
		    TheScout.isAvailable = delegate {
				// Keyed on a "world" entry in GameManager.Instance.game rather than on stores. The
				// master event uses the same condition.
				return GameManager.Instance.activeModule == Modules.Fabricator && GameManager.Instance.game.ContainsKey("world");
			};
			Dictionary<string, scenesParam> TheScoutScene = new Dictionary<string, scenesParam>();
			scenesParam TheScoutStart = new scenesParam();
			TheScoutStart.text = new string[] {"the scout says she's been all over.", "willing to talk about it, for a price."};
			TheScoutStart.notification = "a scout stops for the night";
			TheScoutStart.blink = true;
			Dictionary<string, Buttons> TheScoutStartbuttons = new Dictionary<string, Buttons>();
			Buttons mapButton = new Buttons();
			// Has no available predicate, so the map stays on offer on every visit. onChoose adds
			// 1 to the "uncovermap" game entry through addGame, and no nextScene is set.
			mapButton.cost = new Dictionary<string, float>() {{"fur", 200}, {"scales", 10}};
			mapButton.notification = "the map uncovers a bit of the world";
			mapButton.onChoose = delegate {
				GameManager.Instance.addGame("uncovermap", 1);
			};
			TheScoutStartbuttons.Add("buy map", mapButton);
			Buttons scoutButton = new Buttons();
			// Hidden once the "scout" perk is held, so the 100 fur, 50 scales and 20 teeth price
			// can be paid at most while the perk is absent.
			scoutButton.available = delegate {
				return GameManager.Instance.perks.ContainsKey("scout") == false;
			};
			scoutButton.cost = new Dictionary<string, float>() {{"fur", 100}, {"scales", 50}, {"teeth", 20}};
			scoutButton.onChoose = delegate {
				GameManager.Instance.addPerk("scout");
			};
			TheScoutStartbuttons.Add("learn scouting", scoutButton);
			Buttons TheScoutGoodbye = new Buttons();
			TheScoutGoodbye.nextScene = new Dictionary<string, float>() {{"end", 1f}};
			TheScoutStartbuttons.Add("say goodbye", TheScoutGoodbye);
			TheScoutStart.buttons = TheScoutStartbuttons;
			TheScoutScene.Add("start", TheScoutStart);
			TheScout.scenes = TheScoutScene;
			allEvents.Add (TheScout);

		    EventParam TheMaster = new EventParam();
		    TheMaster.title = "The Master";
        TheMaster.imagefile = "room8_the_wandering_master";
        TheMaster.isAvailable = delegate {
		  	return GameManager.Instance.activeModule == Modules.Fabricator && GameManager.Instance.game.ContainsKey("world");
		    };
		    Dictionary<string, scenesParam> TheMasterScene = new Dictionary<string, scenesParam>();
		    scenesParam TheMasterStart = new scenesParam();
		    TheMasterStart.text = new string[] {"an old wanderer arrives.", "he smiles warmly and asks for lodgings for the night."};
		    TheMasterStart.notification = "an old wanderer arrives";
		    TheMasterStart.blink = true;
		    Dictionary<string, Buttons> TheMasterButtons = new Dictionary<string, Buttons>();
      Buttons MasterAgree = new Buttons();
      // The cost mixes three stores: 100 cured meat, 100 fur and 1 torch. Only after paying it
      // does the flow reach the "agree" scene with the perk choices.
      MasterAgree.cost = new Dictionary<string, float> {{"cured meat", 100}, {"fur", 100}, {"torch", 1}};
      MasterAgree.nextScene = new Dictionary<string, float>() {{"agree", 1f}};
      TheMasterButtons.Add("agree", MasterAgree);
      Buttons MasterDisagree = new Buttons();
      MasterDisagree.nextScene = new Dictionary<string, float>() {{"end", 1f}};
      TheMasterButtons.Add("turn him away", MasterDisagree);
      TheMasterStart.buttons = TheMasterButtons;
      TheMasterScene.Add("start", TheMasterStart);
      
      scenesParam TheMasterAgree = new scenesParam();
      TheMasterAgree.text = new string[] {"in exchange, the wanderer offers his wisdom."};
      Dictionary<string, Buttons> TheMasterChoices = new Dictionary<string, Buttons>();
      Buttons MasterEvasion = new Buttons();
      // Each of the three wisdom buttons hides itself once its own perk is held. The "nothing"
      // button has no available predicate, unlike the other three.
      MasterEvasion.available = delegate {
        return GameManager.Instance.perks.ContainsKey("evasive") == false;
      };
      // Perk keys differ from button labels: "evasion" adds "evasive", "precision" adds "precise",
      // and "force" adds "barbarian". The available checks must use the perk key, not the label.
      MasterEvasion.onChoose = delegate {
        GameManager.Instance.addPerk("evasive");
      };
      MasterEvasion.nextScene = new Dictionary<string, float>() {{"end", 1f}};
      TheMasterChoices.Add("evasion", MasterEvasion);
      Buttons MasterPrecision = new Buttons();
      MasterPrecision.available = delegate {
        return GameManager.Instance.perks.ContainsKey("precise") == false;
      };
      MasterPrecision.onChoose = delegate {
        GameManager.Instance.addPerk("precise");
      };
      MasterPrecision.nextScene = new Dictionary<string, float>() {{"end", 1f}};
      TheMasterChoices.Add("precision", MasterPrecision);
      Buttons MasterForce = new Buttons();
      MasterForce.available = delegate {
        return GameManager.Instance.perks.ContainsKey("barbarian") == false;
      };
      MasterForce.onChoose = delegate {
        GameManager.Instance.addPerk("barbarian");
      };
      MasterForce.nextScene = new Dictionary<string, float>() {{"end", 1f}};
      TheMasterChoices.Add("force", MasterForce);
      Buttons MasterNothing = new Buttons();
      MasterNothing.nextScene = new Dictionary<string, float>() {{"end", 1f}};
      TheMasterChoices.Add("nothing", MasterNothing);
      
      TheMasterAgree.buttons = TheMasterChoices;
        
		    TheMasterScene.Add("agree", TheMasterAgree);
		    TheMaster.scenes = TheMasterScene;
		    allEvents.Add (TheMaster);
		    
		    EventParam SickMan = new EventParam();
		    SickMan.title = "The Sick Man";
        SickMan.imagefile = "room9_the_sick_man";
        SickMan.isAvailable = delegate {
		  	// Requires medicine strictly above zero, so the single medicine cost of the give
		  	// button is held whenever the event appears under this check.
		  	return GameManager.Instance.activeModule == Modules.Fabricator && GameManager.Instance.getStore("medicine") > 0;
		    };
		    Dictionary<string, scenesParam> SickManScene = new Dictionary<string, scenesParam>();
		    scenesParam SickManStart = new scenesParam();
		    SickManStart.text = new string[] {"a man hobbles up, coughing.", "he begs for medicine."};
		    SickManStart.notification = "a sick man hobbles up";
		    SickManStart.blink = true;
		    Dictionary<string, Buttons> SickManButtons = new Dictionary<string, Buttons>();
      Buttons SickManMedicine = new Buttons();
      SickManMedicine.cost = new Dictionary<string, float> {{"medicine", 1}};
      SickManMedicine.notification = "the man swallows the medicine eagerly";
      // Four outcomes keyed to the scenes below, with ascending values 0.1, 0.3, 0.5 and 1;
      // "nothing" carries the final 1.
      SickManMedicine.nextScene = new Dictionary<string, float>() {{"alloy", 0.1f}, {"cells", 0.3f}, {"scales", 0.5f}, {"nothing", 1f}};
      SickManButtons.Add("give 1 medicine", SickManMedicine);
      Buttons SickManGoodbye = new Buttons();
      SickManGoodbye.nextScene = new Dictionary<string, float>() {{"end", 1f}};
      SickManButtons.Add("tell him to leave", SickManGoodbye);
      SickManStart.buttons = SickManButtons;
      SickManScene.Add("start", SickManStart);
      
      scenesParam SickManAlloy = new scenesParam();
      // The scene keyed "alloy" adds one "dragon herb" to stores in onLoad, then passes "flurry"
      // and "dragon herb" to ToMobileNative. No reward field is set.
      SickManAlloy.onLoad = delegate {
        GameManager.Instance.addStore("dragon herb", 1);
        GameManager.Instance.ToMobileNative("flurry", "dragon herb");
      };
      SickManAlloy.text = new string[] {"the man is thankful.", "he leaves a reward.", "some weird metal he picked up on his travels."};
      Dictionary<string, Buttons> SickManAlloyChoices = new Dictionary<string, Buttons>();
      Buttons SickManAlloyGoodbye = new Buttons();
      SickManAlloyGoodbye.nextScene = new Dictionary<string, float>() {{"end", 1f}};
      SickManAlloyChoices.Add("say goodbye", SickManAlloyGoodbye);
      SickManAlloy.buttons = SickManAlloyChoices;
		    SickManScene.Add("alloy", SickManAlloy);

      scenesParam SickManCells = new scenesParam();
      // Grants 3 energy cells through onLoad rather than through the reward field used by the
      // beggar and outside-noises scenes.
      SickManCells.onLoad = delegate {
        GameManager.Instance.addStore("energy cell", 3);
      };
      SickManCells.text = new string[] {"the man is thankful.", "he leaves a reward.", "some weird glowing boxes he picked up on his travels."};
      Dictionary<string, Buttons> SickManCellsChoices = new Dictionary<string, Buttons>();
      Buttons SickManCellsGoodbye = new Buttons();
      SickManCellsGoodbye.nextScene = new Dictionary<string, float>() {{"end", 1f}};
      SickManCellsChoices.Add("say goodbye", SickManCellsGoodbye);
      SickManCells.buttons = SickManCellsChoices;
		    SickManScene.Add("cells", SickManCells);
		    
		    scenesParam SickManScales = new scenesParam();
      // Grants 5 scales through onLoad, a quarter of the beggar's flat 20.
      SickManScales.onLoad = delegate {
        GameManager.Instance.addStore("scales", 5);
      };
      SickManScales.text = new string[] {"the man is thankful.", "he leaves a reward.", "all he has are some scales."};
      Dictionary<string, Buttons> SickManScalesChoices = new Dictionary<string, Buttons>();
      Buttons SickManScalesGoodbye = new Buttons();
      SickManScalesGoodbye.nextScene = new Dictionary<string, float>() {{"end", 1f}};
      SickManScalesChoices.Add("say goodbye", SickManScalesGoodbye);
      SickManScales.buttons = SickManScalesChoices;
		    SickManScene.Add("scales", SickManScales);
      
      scenesParam SickManNothing = new scenesParam();
      // The only sick-man outcome with neither onLoad nor reward, so medicine is spent for no
      // return here.
      SickManNothing.text = new string[] {"the man expresses his thanks and hobbles off."};
      Dictionary<string, Buttons> SickManNothingChoices = new Dictionary<string, Buttons>();
      Buttons SickManNothingGoodbye = new Buttons();
      SickManNothingGoodbye.nextScene = new Dictionary<string, float>() {{"end", 1f}};
      SickManNothingChoices.Add("say goodbye", SickManNothingGoodbye);
      SickManNothing.buttons = SickManNothingChoices;
		    SickManScene.Add("nothing", SickManNothing);
		    SickMan.scenes = SickManScene;
		    allEvents.Add (SickMan);
		  
			// Published last, after all nine events are complete; see the note where allEvents is
			// created.
			Room = allEvents;
		}
}
