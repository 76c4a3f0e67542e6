/*
 * Holds the crafting and trading tables. Each entry maps an item name to an ItemCraftable whose
 * cost delegate builds a new resource-to-amount dictionary every time it is called. Most costs are
 * fixed. The trap and hut costs read the current building count from GameManager.Instance, so a
 * caller must run cost at the moment of purchase rather than keep an earlier result. Craftables
 * and TradeGoods belong to each Room instance, while MiscItems is one static table shared by all
 * of them. The float fields at the end keep timing values next to the tables.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Room has no methods of its own. Besides the tables and timings it holds only the changed flag,
/// which nothing in this class reads or sets.
/// </summary>
public class Room
{
//Craftable items
    public bool changed;
    
//[Buildings]--D	
public Dictionary<string, ItemCraftable> Craftables = new Dictionary<string, ItemCraftable>(){
		{"trap",new ItemCraftable(){maximum=10, availableMsg = "builder says she can make traps to catch any creatures might still be alive out there",
										  buildMsg = "more traps to catch more creatures",
										  maxMsg= "more traps won't help now",
										  type="building",
										  cost = () => {
											// The count is read each time the delegate runs, so
											// the price rises by 10 wood per trap already built:
											// the first trap costs 10, and with 3 built the next
											// costs 10+3*10 = 40.
											int count = GameManager.Instance.getBuilding("trap");
											return new Dictionary<string, float>(){{"wood", 10+count*10}};
										}}},
		{"cart",new ItemCraftable(){maximum=1, availableMsg = "builder says she can make a cart for carrying wood",
				buildMsg = "the rickety cart will carry more wood from the forest",
										  type="building",
										  cost = () => {
											// Even a fixed cost returns a new dictionary on every
											// call, so a caller can alter the returned amounts
											// without changing later quotes.
											return new Dictionary<string, float>(){{"wood", 30}};
										}}},
		{"hut",new ItemCraftable(){maximum=20, availableMsg = "builder says there are more wanderers. says they'll work, too.",
				buildMsg = "builder puts up a hut, out in the forest. says word will get around.",
				maxMsg = "no more room for huts.",
										  type="building",
										  cost = () => {
											// The hut price grows by 50 wood per existing hut: 100
											// with none built, 100+4*50 = 300 with four. The entry
											// lists a maximum of 20.
											int count = GameManager.Instance.getBuilding("hut");
											return new Dictionary<string, float>(){{"wood", 100+count*50}};
										}}},
		{"lodge",new ItemCraftable(){maximum=1, availableMsg = "villagers could help hunt, given the means",
				buildMsg = "the hunting lodge stands in the forest, a ways out of town",
										  type="building",
										  cost = () => {
											// The lodge asks for three resources at once. Float
											// literals with the F suffix and plain int literals
											// both convert to the float value type of the
											// dictionary.
											return new Dictionary<string, float>(){{"wood", 200.0F}, {"fur", 10}, {"meat", 5.0F}};
										}}},
		{"trading post",new ItemCraftable(){maximum=1, availableMsg = "a trading post would make commerce easier",
				buildMsg = "now the nomads have a place to set up shop, they might stick around a while",
										  type="building",
										  cost = () => {
											return new Dictionary<string, float>(){{"wood", 400}, {"fur", 100}};
										}}},
		{"tannery",new ItemCraftable(){maximum=1, availableMsg = "builder says leather could be useful. says the villagers could make it.",
				buildMsg = "tannery goes up quick, on the edge of the village",
										  type="building",
										  cost = () => {
											return new Dictionary<string, float>(){{"wood", 500}, {"fur", 50}};
										}}},
		{"smokehouse",new ItemCraftable(){maximum=1, availableMsg = "should cure the meat, or it'll spoil. builder says she can fix something up.",
				buildMsg = "builder finishes the smokehouse. she looks hungry.",
										  type="building",
										  cost = () => {
											return new Dictionary<string, float>(){{"wood", 600}, {"meat", 50}};
										}}},			
		{"workshop",new ItemCraftable(){maximum=1, availableMsg = "builder says she could make finer things, if she had the tools",
				buildMsg = "workshop's finally ready. builder's excited to get to it",
										  type="building",
										  cost = () => {
											// Scales are also listed under TradeGoods, so the
											// workshop depends on trading as well as gathering.
											return new Dictionary<string, float>(){{"wood", 800}, {"leather", 100}, {"scales", 10}};
										}}},
		{"steelworks",new ItemCraftable(){maximum=1, availableMsg = "builder says the villagers could make steel, given the tools",
				buildMsg = "a haze falls over the village as the steelworks fires up",
										  type="building",
										  cost = () => {
											// Iron and coal both appear as trade goods below,
											// bought with fur, scales and teeth.
											return new Dictionary<string, float>(){{"wood", 1500}, {"iron", 100}, {"coal", 100}};
										}}},
		{"armoury",new ItemCraftable(){maximum=1, availableMsg = "builder says it'd be useful to have a steady source of bullets",
				buildMsg = "armoury's done, welcoming back the weapons of the past.",
										  type="building",
										  cost = () => {
											// The armoury costs steel, which appears under
											// TradeGoods, together with sulphur.
											return new Dictionary<string, float>(){{"wood", 3000}, {"steel", 100}, {"sulphur", 50}};
										}}},			
//---Tools & Consumibles---
		{"torch",new ItemCraftable(){ 
				buildMsg = "a torch to keep the dark away",
										  type="tool",
										  cost = () => {
											// No maximum is set for the torch, unlike the
											// buildings above, and its type is "tool".
											return new Dictionary<string, float>(){{"wood", 1}, {"cloth", 1}};
										}}},
		{"waterskin",new ItemCraftable(){maximum=1,
				buildMsg = "this waterskin'll hold a bit of water, at least",
				type="upgrade",
										  cost = () => {
											// The waterskin, cask and water tank each list a
											// maximum of 1 and share the type "upgrade".
											return new Dictionary<string, float>(){{"leather", 50}};
										}}},
		{"cask",new ItemCraftable(){maximum=1,
				buildMsg = "the cask holds enough water for longer expeditions",
				type="upgrade",
										  cost = () => {
											return new Dictionary<string, float>(){{"leather", 100}, {"iron", 20}};
										}}},
		{"water tank",new ItemCraftable(){maximum = 1,
				buildMsg = "never go thirsty again", type="upgrade",
										  cost = () => {
											return new Dictionary<string, float>(){{"iron", 100}, {"steel", 50}};
										}}},
		
		{"bone spear",new ItemCraftable(){buildMsg = "this spear's not elegant, but it's pretty good at stabbing",
				type="weapon",
										  cost = () => {
											// The bone spear is a weapon with no maximum. Its
											// teeth cost ties it to the same resource the trade
											// goods use.
											return new Dictionary<string, float>(){{"wood", 100}, {"teeth", 5}};
										}}},
//---Equipment---
		{"rucksack",new ItemCraftable(){maximum = 1, buildMsg = "carrying more means longer expeditions to the wilds", type="upgrade",
										  cost = () => {
											// The rucksack, wagon and convoy are single upgrades
											// whose costs climb from leather only to wood, iron
											// and steel.
											return new Dictionary<string, float>(){{"leather", 200}};
										}}},
		{"wagon",new ItemCraftable(){maximum=1,buildMsg = "the wagon can carry a lot of supplies", type="upgrade",
										  cost = () => {
											return new Dictionary<string, float>(){{"wood", 500}, {"iron", 100}};
										}}},
		{"convoy",new ItemCraftable(){maximum=1, buildMsg = "the convoy can haul mostly everything", type="upgrade",
										  cost = () => {
											return new Dictionary<string, float>(){{"wood", 1000}, {"iron", 200}, {"steel", 100}};
										}}},
										
		{"l armour",new ItemCraftable(){maximum=1, buildMsg = "leather's not strong. better than rags, though.", type="upgrade",
										  cost = () => {
											// All three armours share the 200 leather base and
											// differ only in their second resource: 20 scales, 100
											// iron or 100 steel.
											return new Dictionary<string, float>(){{"leather", 200}, {"scales", 20}};
										}}},
		{"i armour",new ItemCraftable(){maximum=1,buildMsg = "iron's stronger than leather", type="upgrade",
										  cost = () => {
											return new Dictionary<string, float>(){{"leather", 200}, {"iron", 100}};
										}}},
		{"s armour",new ItemCraftable(){maximum=1,buildMsg = "steel's stronger than iron", type="upgrade",
										  cost = () => {
											return new Dictionary<string, float>(){{"leather", 200}, {"steel", 100}};
										}}},
//---Weapons---
		{"iron sword",new ItemCraftable(){buildMsg = "sword is sharp. good protection out in the wilds.", type="weapon",
										  cost = () => {
											// The swords and rifle set no maximum, as with the
											// bone spear.
											return new Dictionary<string, float>(){{"wood", 200}, {"leather", 50}, {"iron", 20}};
										}}},
		{"steel sword",new ItemCraftable(){buildMsg = "the steel is strong, and the blade true.", type="weapon",
										  cost = () => {
											return new Dictionary<string, float>(){{"wood", 500}, {"leather", 100}, {"steel", 20}};
										}}},
		{"rifle",new ItemCraftable(){buildMsg = "the steel is strong, and the blade true.", type="weapon",
										  cost = () => {
											return new Dictionary<string, float>(){{"wood", 200}, {"steel", 50}, {"sulphur", 50}};
										}}},
	};
	//Trade Goods
	public Dictionary<string, ItemCraftable> TradeGoods = new Dictionary<string, ItemCraftable>()
	{
		{"scales",new ItemCraftable(){type="good", cost = () => {
										// Every trade good has the type "good" and is priced only
										// in fur, scales and teeth, so scales and teeth, once
										// bought, pay for the goods further down.
										return new Dictionary<string, float>(){{"fur", 150}};
									}}},
        {"teeth",new ItemCraftable(){type="good", cost = () => {
										return new Dictionary<string, float>(){{"fur", 300}};
									}}},
        {"iron",new ItemCraftable(){type="good", cost = () => {
										// Iron needs scales as well as fur, and scales are
										// themselves bought with fur, so the full fur outlay is
										// more than the 150 shown.
										return new Dictionary<string, float>(){{"fur", 150}, {"scales", 50}};
									}}},
        {"coal",new ItemCraftable(){type="good", cost = () => {
										return new Dictionary<string, float>(){{"fur", 200}, {"teeth", 50}};
									}}},
        {"steel",new ItemCraftable(){type="good", cost = () => {
										return new Dictionary<string, float>(){{"fur", 300}, {"scales", 50}, {"teeth", 50}};
									}}}, 
		{"medicine",new ItemCraftable(){type="good", cost = () => {
										return new Dictionary<string, float>(){{"scales", 50}, {"teeth", 30}};
									}}},
		{"bullets",new ItemCraftable(){type="good", cost = () => {
										return new Dictionary<string, float>(){{"scales", 10}};
									}}},
		{"energy cell",new ItemCraftable(){type="good", cost = () => {
										return new Dictionary<string, float>(){{"scales", 10}, {"teeth", 10}};
									}}},
        {"bolas",new ItemCraftable(){type="good", cost = () => {
										return new Dictionary<string, float>(){{"teeth", 10}};
									}}},
		{"grenade",new ItemCraftable(){type="good", cost = () => {
										return new Dictionary<string, float>(){{"scales", 100}, {"teeth", 50}};
									}}},
		{"bayonet",new ItemCraftable(){type="good", cost = () => {
										return new Dictionary<string, float>(){{"scales", 500}, {"teeth", 250}};
									}}},
		{"dragon herb",new ItemCraftable(){type="good", cost = () => {
										// Dragon herb is the most expensive good here. It is the
										// store value that ShipTap spends to raise power and
										// speed.
										return new Dictionary<string, float>(){{"fur", 1500}, {"scales", 750}, {"teeth", 300}};
									}}},
		{"compass",new ItemCraftable(){type="good", maximum=1, cost = () => {
										// Compass is the only trade good that lists a maximum, set
										// to 1.
										return new Dictionary<string, float>(){{"fur", 400}, {"scales", 20}, {"teeth", 10}};
									}}},
		
	};
	/// <summary>
	/// Static, so every Room shares this one table. Its entry sets only a type and no cost
	/// delegate.
	/// </summary>
	public static Dictionary<string, ItemCraftable> MiscItems = new Dictionary<string, ItemCraftable>()
	{
        {"laser rifle",new ItemCraftable(){type="weapon"}},
		
	};
//Tweakables
public float _FIRE_COOL_DELAY = 300;
/// <summary>
/// The timings are public instance fields with default values, so each Room carries its own copy
/// that can be changed separately.
/// </summary>
public float _ROOM_WARM_DELAY = 30;
public float _BUILDER_STATE_DELAY = 30;
public float _STOKE_COOLDOWN = 8;
public float _NEED_WOOD_DELAY = 15;
}
