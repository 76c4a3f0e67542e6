/*
 * Builds a fixed catalogue of village events as data, each pairing a title and image name with an
 * availability predicate and a graph of named scenes. The constructor fills Outside with six
 * events, each gated on ActiveModule.Outside plus building, population, store or game-data values,
 * then fills Global with a thief event that also applies at Home. Scenes link through buttons
 * whose nextScene maps scene names to float values, with "end" as the exit, and their onLoad
 * callbacks change GameManager state and refresh the UI when a scene opens. killVillagers is the
 * shared helper several scenes call to take deaths out of the population and then trim worker
 * assignments to match the survivors.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using System;
using System.Linq;
using Random = UnityEngine.Random;

/// <summary>
/// One event: isAvailable is polled to decide whether it may fire, and scenes holds its scenes
/// keyed by name; every event built here enters at "start".
/// </summary>
public class EventParam
{
	public string title;
	public string imagefile;
	/// <summary>
	/// A parameterless predicate of the delegate type declared below; each one here reads live
	/// GameManager state, so its answer can change between calls.
	/// </summary>
	public isAvailableDelegate isAvailable;
	public Dictionary<string, scenesParam> scenes;

	public delegate bool isAvailableDelegate();
}

public class EventsOustide {

	/// <summary>
	/// Outside holds events that need ActiveModule.Outside; Global holds only the thief, which also
	/// fires at Home.
	/// </summary>
	public List<EventParam> Outside;
	public List<EventParam> Global;
	

	public EventsOustide ()
	{
		Outside = new List<EventParam> ();

		EventParam eventTrap = new EventParam ();
		eventTrap.title = "A Ruined Trap";
		eventTrap.imagefile = "village1_ruined_traps";
		// Needs at least one trap, which also keeps the random range in the start scene's onLoad
		// from being empty.
		eventTrap.isAvailable = () => GameManager.Instance.activeModule == ActiveModule.Outside && GameManager.Instance.getBuilding("trap") > 0;
		
		var traps_scene = new Dictionary<string, scenesParam> ();
		traps_scene.Add("start", new scenesParam {
				text = new string[]{"some of the traps have been torn apart.", "large prints lead away, into the forest."},
				onLoad = () => {
					// The integer overload of Random.Range excludes its upper bound, so the +1
					// makes the loss run from one to every trap; with 3 traps it destroys 1, 2 or
					// 3.
					int traps = Random.Range(1, GameManager.Instance.getBuilding("trap") + 1);
					GameManager.Instance.addBuilding("trap", -traps);
					// The trap count just changed, so the village view, trap button and build
					// popup are refreshed to show it.
					GameManager.Instance.gameScene.outsideCode.updateVillage();
					GameManager.Instance.gameScene.outsideCode.updateTrapButton();						
					GameManager.Instance.gameScene.updatebuildpopup("build");
				},
				notification = "some traps have been destroyed",
				blink = true,
				buttons = new Dictionary<string, Buttons> {
					{
							"track them",
							new Buttons {
								nextScene = new Dictionary<string, float> {
									{"nothing", 0.5f}, {"catch", 1f}
								}
							}
					},
					{
						"ignore them",
						new Buttons { 
							nextScene = new Dictionary<string, float> {
								{"end", 1f}
							}
						}
					}
				}
		});
		// Reached from "track them"; it only leads home, while "catch" below pays fur, meat and
		// teeth.
		traps_scene.Add("nothing", new scenesParam{
				text = new string[]{"the tracks disappear after just a few minutes.", "the forest is silent."},
				buttons = new Dictionary<string, Buttons> {
					{"go home", new Buttons { 
							nextScene = new Dictionary<string, float>{{"end", 1f}}	} }
				}
		});

		traps_scene.Add("catch", new scenesParam{
				text = new string[]{"not far from the village lies a large beast, its fur matted with blood.", "it puts up little resistance before the knife."},
				reward = new Dictionary<string, float>{{"fur", 100}, {"meat", 100}, {"teeth", 10}},
				buttons = new Dictionary<string, Buttons> {
					{"go home", new Buttons { 
							nextScene = new Dictionary<string, float>{{"end", 1f}}	} }
				}
		});
			
		eventTrap.scenes = traps_scene;
		Outside.Add (eventTrap);


		//-------------------------------------------------------------

		EventParam eventFire = new EventParam ();
		eventFire.title = "Fire";
		eventFire.imagefile = "village6_fire";
		// Needs at least one hut, since onLoad removes one.
		eventFire.isAvailable = () => GameManager.Instance.activeModule == ActiveModule.Outside && GameManager.Instance.getBuilding("hut") > 0;
		
		var sceneFire = new Dictionary<string, scenesParam> ();
		sceneFire.Add("start", new scenesParam {
			text = new string[]{"a fire rampages through one of the huts, destroying it.", "all residents in the hut perished in the fire."},
			notification = "a fire has started",
			blink = true,
			onLoad = () => {
				// Always four deaths, not tied to the population or hut count; killVillagers also
				// trims workers when the assigned workers no longer fit in the population.
				killVillagers(4);
				GameManager.Instance.addBuilding("hut", -1);
				GameManager.Instance.gameScene.updatebuildpopup("build");
			},
			buttons = new Dictionary<string, Buttons> {
				{
					"mourn",
					new Buttons {
						notification = "some villagers have died",
						nextScene = new Dictionary<string, float> {
									{"end", 1f} 
								}
						}
				}
			}
		});
		eventFire.scenes = sceneFire;
		Outside.Add (eventFire);

		//-------------------------------------------------------------

		EventParam eventSickness = new EventParam ();
		eventSickness.title = "Sickness";
		eventSickness.imagefile = "village4_sickness";
		// Both population bounds are strict, so this covers 11 to 49 villagers, and at least one
		// medicine must be in store for the "1 medicine" button.
		eventSickness.isAvailable = 
			() => GameManager.Instance.activeModule == ActiveModule.Outside 
			      && 10 < GameManager.Instance.getGame("population")
			      && GameManager.Instance.getGame("population") < 50
			      && GameManager.Instance.getStore("medicine") > 0;
		
		var sceneSickness = new Dictionary<string, scenesParam> ();
		sceneSickness.Add("start", new scenesParam {
			text = new string[]{"a sickness is spreading through the village.", "medicine is needed immediately."},
			blink = true,
			buttons = new Dictionary<string, Buttons> {
				{
					"1 medicine",
					new Buttons {
						cost = new Dictionary<string, float>{{"medicine", 1}},
						nextScene = new Dictionary<string, float> {
									{"healed", 1f} 
								}
						}
				},
				{
					"ignore it",
					new Buttons {
						nextScene = new Dictionary<string, float> {
									{"death", 1f} 
								}
						}
				}
			}
		});
		
		sceneSickness.Add("healed", new scenesParam{
			text = new string[]{"the sickness is cured in time."},
			buttons = new Dictionary<string, Buttons> {
				{"go home", new Buttons { 
						nextScene = new Dictionary<string, float>{{"end", 1f}}	} }
			}
		});

		sceneSickness.Add("death", new scenesParam {
			text = new string[]{"the sickness spreads through the village.", "the days are spent with burials.", "the nights are rent with screams."},
			onLoad = () => killVillagers(Random.Range(1, 21)),
			buttons = new Dictionary<string, Buttons> { {"go home", new Buttons { 
						nextScene = new Dictionary<string, float>{{"end", 1f}}	} }
				
			}
		});

		eventSickness.scenes = sceneSickness;
		Outside.Add (eventSickness);

		//-------------------------------------------------------------

		EventParam eventPlague = new EventParam ();
		eventPlague.title = "Plague";
		eventPlague.imagefile = "village5_epidemic";
		// Strictly above 50; with exactly 50 villagers neither sickness (below 50) nor plague
		// applies. Only one medicine is needed for this check, though the cure button costs five.
		eventPlague.isAvailable = () => GameManager.Instance.activeModule == ActiveModule.Outside 
		                                && GameManager.Instance.getGame("population") > 50
		                                && GameManager.Instance.getStore("medicine") > 0;
		var scenePlague = new Dictionary<string, scenesParam> ();
		scenePlague.Add("start", new scenesParam {
			text = new string[]{"a terrible plague is fast spreading through the village.", "medicine is needed immediately."},
			blink = true,
			buttons = new Dictionary<string, Buttons> {
				{
					"buy medicine",
					new Buttons {
						cost = new Dictionary<string, float>{{"scales", 70}, {"teeth", 50}},
						reward = new Dictionary<string, float>(){{"medicine", 1}}
					}
				},
				{
					"5 medicine",
					new Buttons {
						cost = new Dictionary<string, float>{{"medicine", 5}},
						nextScene = new Dictionary<string, float> {
									{"healed", 1f} 
								}
						}
				},
				{
					"do nothing",
					new Buttons {
						nextScene = new Dictionary<string, float> {
									{"death", 1f} 
								}
						}
				}
			}
		});
		
		scenePlague.Add("healed", new scenesParam{
			text = new string[]{"the plague is kept from spreading.", "only a few die.", "the rest bury them."},
			buttons = new Dictionary<string, Buttons> {
				{"go home", new Buttons { 
						nextScene = new Dictionary<string, float>{{"end", 1f}}	} }
			}
		});
		
		scenePlague.Add("death", new scenesParam {
			text = new string[]{"the plague rips through the village.", "the nights are rent with screams.", "the only hope is a quick death."},
			onLoad = () => killVillagers(Random.Range(10, 81)),
			buttons = new Dictionary<string, Buttons> { {"go home", new Buttons { 
						nextScene = new Dictionary<string, float>{{"end", 1f}}	} }
				
			}
		});
		
		eventPlague.scenes = scenePlague;
		Outside.Add (eventPlague);




		//******************************
		//  Beast Attack
		//******************************

		EventParam eventBeast = new EventParam ();
		eventBeast.title = "A Beast Attack";
		eventBeast.imagefile = "village2_beast_attack";
		eventBeast.isAvailable = () => GameManager.Instance.activeModule == ActiveModule.Outside 
									&& GameManager.Instance.getGame("population") > 0;

		var sceneBeast = new Dictionary<string, scenesParam> ();
		sceneBeast.Add("start", new scenesParam {
			text = new string[]{"a pack of snarling beasts pours out of the trees.", "the fight is short and bloody, but the beasts are repelled.", "the villagers retreat to mourn the dead."},
			onLoad = () => killVillagers(Random.Range(1, 11)),
			reward = new Dictionary<string, float> { {"fur", 100}, {"meat", 100}, {"teeth", 10} },
			blink = true,
			buttons = new Dictionary<string, Buttons> {
				{"go home", new Buttons { 
							nextScene = new Dictionary<string, float>{{"end", 1f}}	} }
				}
		});
		eventBeast.scenes = sceneBeast;
		Outside.Add (eventBeast);

		//******************************
		//  Military
		//******************************

		EventParam eventMilitary = new EventParam ();
		eventMilitary.title = "A Military Raid";
		eventMilitary.imagefile = "village3_soldier_attack";
		eventMilitary.isAvailable = () => GameManager.Instance.activeModule == ActiveModule.Outside  
									&& GameManager.Instance.getGame("population") > 0
									&& GameManager.Instance.game.ContainsKey("cityCleared");

		var sceneMilitary = new Dictionary<string, scenesParam> ();
		sceneMilitary.Add("start", new scenesParam {
			text = new string[]{"a gunshot rings through the trees.", "well armed men charge out of the forest, firing into the crowd.", "after a skirmish they are driven away, but not without losses."},
			onLoad = () => killVillagers(Random.Range(1, 41)),
			reward = new Dictionary<string, float> { {"bullets", 10}, {"cured meat", 50} },
			blink = true,
			buttons = new Dictionary<string, Buttons> {
				{"go home", new Buttons { 
						nextScene = new Dictionary<string, float>{{"end", 1f}}	} }
			}
		});
		eventMilitary.scenes = sceneMilitary;
		Outside.Add (eventMilitary);

		//***************************
		//  THIEF
		//***************************
		Global = new List<EventParam>();

		EventParam eventThief = new EventParam ();
		eventThief.title = "The Thief";
		eventThief.imagefile = "outside1_the_thief";
		// The thief event goes into the Global list and can fire at Home as well as Outside. It
		// stays available while the thieves flag in the game data is above 0.
		eventThief.isAvailable = () => {
			return (GameManager.Instance.activeModule == ActiveModule.Home || GameManager.Instance.activeModule == ActiveModule.Outside)
				&& GameManager.Instance.getGame("thieves") > 0;
		};
		
		var scene_thief = new Dictionary<string, scenesParam> ();
		// Both branches end the thief run; the choice decides only whether the stolen goods come
		// back or the stealthy perk is gained.
		scene_thief.Add("start", new scenesParam {
			text = new string[]{"the villagers haul a filthy man out of the store room.", 
								"say his folk have been skimming the supplies.", 
								"say he should be strung up as an example."},
		    notification = "a thief is caught",
			blink = true,
			buttons = new Dictionary<string, Buttons> {
				{ "hang him", new Buttons {
						nextScene = new Dictionary<string, float> {
						{"hang", 1f}
						}	} },
				{ "spare him", new Buttons {
						nextScene = new Dictionary<string, float> {
						{"spare", 1f}
						}	} }
				
			}
		});
		
		scene_thief.Add("hang", new scenesParam{	
			text = new string[]{"the villagers hang the thief high in front of the store room.", 
				"the point is made. in the next few days, the missing supplies are returned."
			},
			onLoad = () => 
			{
			    // Both endings set the thieves flag to 0, zero its income and save the game data. The
			    // key stays, so the stores check never starts the thieves again.
			    if (GameManager.Instance.game.ContainsKey("thieves")) {
			        GameManager.Instance.game["thieves"] = 0;
			        GameManager.Instance.gameScene.setIncome("thieves", 0);
			        PlayerPrefs.SetString("game", Json.Serialize(GameManager.Instance.game));
			    }
				// Everything recorded in stolen goes back into the stores, then the dictionary is
				// emptied and saved empty so a reload does not bring the goods back again.
				GameManager.Instance.addStoreM(GameManager.Instance.stolen);
				GameManager.Instance.stolen.Clear();
				PlayerPrefs.SetString("stolen", Json.Serialize(GameManager.Instance.stolen));

			},
			buttons = new Dictionary<string, Buttons> { {"leave", new Buttons { 
						nextScene = new Dictionary<string, float>{{"end", 1f}}	} }
			}
		});

		scene_thief.Add("spare", new scenesParam{	
			text = new string[]{"the man says he's grateful. says he won't come around any more.", 
				"shares what he knows about sneaking before he goes."
			},
			onLoad = () => 
			{
			    if (GameManager.Instance.game.ContainsKey("thieves")) {
			        GameManager.Instance.game["thieves"] = 0;
			        GameManager.Instance.gameScene.setIncome("thieves", 0);
			        PlayerPrefs.SetString("game", Json.Serialize(GameManager.Instance.game));
			    }
				// Sparing grants the stealthy perk instead, and the stolen goods are cleared
				// without being returned to the stores.
				GameManager.Instance.addPerk("stealthy");
				GameManager.Instance.stolen.Clear();
				PlayerPrefs.SetString("stolen", Json.Serialize(GameManager.Instance.stolen));
			},

			buttons = new Dictionary<string, Buttons> { {"leave", new Buttons { 
						nextScene = new Dictionary<string, float>{{"end", 1f}}	} }
			}
		});
		eventThief.scenes = scene_thief;
		// Global is created just before this event and receives only it.
		Global.Add (eventThief);
	}

	/// <summary>
	/// Lowers population by num, then compares the survivors with the workers assigned across all
	/// jobs. Trace: population 10 with jobs of 4 and 5 workers, killing 3 leaves 7, and 7 − 9 = −2,
	/// so two workers must go; if the 4-worker job is enumerated first, it loses 2 and the loop
	/// stops.
	/// </summary>
	void killVillagers(int num) {
	    GameManager.Instance.addGame("population", -num);
	    // Starts from the population after the deaths, so the remainder is the count of villagers
	    // with no job.
	    int notWorkers = GameManager.Instance.getGame("population");
	    foreach (var n in GameManager.Instance.workers) {
	        notWorkers -= GameManager.Instance.workers[n.Key];
	    }
	    // A negative remainder means more workers are assigned than villagers remain, and the
	    // excess must come out of the jobs.
	    if (notWorkers < 0) {
	        int deadWorkers = -notWorkers;
	        // Jobs are drained in the dictionary's enumeration order, so earlier jobs lose workers
	        // first.
	        foreach (var n in GameManager.Instance.workers) {
	            var workerCount = GameManager.Instance.workers[n.Key];
	            // Strictly less: a job with exactly the remaining number of dead goes to the else
	            // branch, loses all of them and ends the loop.
	            if (workerCount < deadWorkers) {
	                deadWorkers -= workerCount;
	                // The whole job is emptied and its count has already been taken from
	                // deadWorkers, so the next job covers the rest.
	                GameManager.Instance.addWoker(n.Key, -GameManager.Instance.workers[n.Key]);
                }
                else {
	                // This job can absorb the remaining dead, so only that many are removed and no
	                // further job is touched.
	                GameManager.Instance.addWoker(n.Key, -deadWorkers);
	                break;
	            }
	        }
	    }
	}
}
