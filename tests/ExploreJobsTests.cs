/*
 * Plays the exploration jobs through HostRun.Run, which takes a save and a list of scripted
 * commands and returns the printed text that the asserts search. Save and Explore build the usual
 * start: a compass, a packed outfit and the walk from the title to stage 1. Steps turns compass
 * letters into touches, and Then flattens single commands and command arrays into one list.
 * Outputs are cut at "scene World" and split on the health counter line, so shows[1] is the show
 * on arrival and each later index follows the next show. Saved reads back what the run wrote to
 * the save file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static HostRun;

// Path, map and world jobs (J17-J20) played through the host on stage 1 (village at (7,7), water north of it).
public class ExploreJobsTests
{
    /// <summary>
    /// Left without its closing brace so that a test can append keys such as highstage before
    /// adding the }.
    /// </summary>
    const string Game = "{\"start\":1,\"fire\":3,\"temperature\":3,\"room\":1,\"outside\":1,\"population\":4,\"openpath\":1";

    // Stores hold a compass (the path tab), the packed items and more; the outfit is the packed items.
    static string Save(string packed, string more = "", string perks = "{}")
    {
        // Empty parts are dropped, so the joined JSON never holds a stray comma. With packed and
        // more both empty, the stores hold only the compass.
        string stores = "{" + string.Join(",", new[] { "\"compass\":1", packed, more }.Where(p => p != "")) + "}";
        return HostRun.NewSave(new Dictionary<string, object> { { "game", Game + "}" }, { "stores", stores }, { "perks", perks },
            { "buildings", "{\"hut\":2,\"trading post\":1}" } },
            new Dictionary<string, object> { { "outfit", "{" + packed + "}" } });
    }

    // From the title to stage 1 with the saved outfit (the supplies view left shut), then the given commands.
    static string Explore(string save, params string[] commands) =>
        Run(save, new[] { "click Play", "wait 3", "click pathTap", "wait 2", "click EmbarkBtn", "wait 2",
            "click StageBtn1", "wait 1", "click Go", "wait 3", "show" }.Concat(commands).ToArray());

    // One tile per touch: N, S, E, W from the screen centre.
    static string[] Steps(string dirs) => dirs.SelectMany(d => new[] {
        d == 'N' ? "touch 360 704 0.1" : d == 'S' ? "touch 360 576 0.1" : d == 'E' ? "touch 424 640 0.1" : "touch 296 640 0.1",
        "wait 1" }).ToArray();

    /// <summary>
    /// Each part is either a single command or an array such as Steps returns. Arrays are spliced
    /// in at their place, so the command order is kept. Any other type fails the string cast.
    /// </summary>
    static string[] Then(params object[] parts) => parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();

    [Fact]
    public void J17_outfitting_packs_within_stock_and_space_then_embarks()
    {
        // Nothing is packed yet; the outfit is chosen in the supplies table during the run.
        string save = Save("", "\"cured meat\":10,\"iron sword\":1,\"rifle\":1,\"bullets\":5,\"medicine\":2,\"l armour\":1,\"waterskin\":1");
        // Each button name such as "cured meat/+" becomes "supplyTable/cured meat/child/updown/+".
        // Three pluses and a minus pack 2 cured meat. The second iron sword plus and the rifle
        // plus are refused. The first EmbarkBtn click is refused, and the one after the view is
        // closed reaches the map.
        string output = Run(save, Then("click Play", "wait 3", "click pathTap", "wait 2", "click supplyBtn", "wait 1", "click EmbarkBtn",
            new[] { "cured meat/+", "cured meat/+", "cured meat/+", "cured meat/-", "iron sword/+", "iron sword/+", "medicine/+",
                "bullets/+", "rifle/+" }.Select(b => "click supplyTable/" + b.Replace("/", "/child/updown/")).ToArray(),
            "wait 1", "show", "click supplyView/Close", "wait 1", "click EmbarkBtn", "wait 2"));
        Assert.Contains("disabled EmbarkBtn", output);
        const string table = "GameScene/PathScene/supplyView/Child/Panel/supplyTable/";
        Assert.Contains(table + "armour/name/num: leather", output);
        Assert.Contains(table + "water/name/num: 20", output);
        Assert.Contains(table + "cured meat/name/num: 2", output);
        Assert.Contains(table + "cured meat/child/available/Num: 8", output);
        Assert.Contains(table + "iron sword/name/num: 1", output);   // one in stock
        Assert.Contains(table + "rifle/name/num: 0", output);        // 5 does not fit in 3.9 free
        Assert.Contains("supplyView/free: free 3/10", output);         // 10 - 6.1 packed
        Assert.Contains("scene Map", output);
        // Packed items leave the stores. Cured meat goes from 10 to 10 - 2 = 8, the only iron
        // sword is gone, and the rifle that did not fit stays.
        var stores = Saved(save, "stores");
        Assert.Equal(8L, stores["cured meat"]);
        Assert.Equal(0L, stores["iron sword"]);
        Assert.Equal(1L, stores["rifle"]);
    }

    [Fact]
    public void J18_stage_map_shows_unlocked_stages_and_the_stage_popup()
    {
        // highstage 3 unlocks stages 1 to 3, and currentstage starts at 2. HighScore_1 and Star_1
        // go in the second dictionary, next to the outfit.
        string save = HostRun.NewSave(new Dictionary<string, object> { { "game", Game + ",\"highstage\":3,\"currentstage\":2}" },
            { "stores", "{\"compass\":1,\"cured meat\":10}" } },
            new Dictionary<string, object> { { "HighScore_1", 1234 }, { "Star_1", 3 }, { "outfit", "{\"cured meat\":3}" } });
        // Clicks the locked StageBtn4, then stage 2, closes its popup and opens stage 1. It then
        // goes Home, embarks again and plays stage 1.
        string output = Run(save, "click Play", "wait 3", "click pathTap", "wait 2", "click EmbarkBtn", "wait 2", "show",
            "click StageBtn4", "wait 1", "show", "click StageBtn2", "wait 1", "show", "click StagePopup/Child/Close",
            "click StageBtn1", "wait 1", "show", "click Home", "wait 2", "show", "click EmbarkBtn", "wait 2",
            "click StageBtn1", "wait 1", "click Go", "wait 3");
        // Keeps everything from the first map scene on, so the title and path output before it is
        // not searched.
        string map = output.Substring(output.IndexOf("scene Map"));
        Assert.Contains("ScrollView/Grid/Map1/StageBtn3/Num: 3", map);
        // Stage 4 is above highstage 3, so its button prints no number and clicking it opens no
        // popup.
        Assert.DoesNotContain("StageBtn4/Num", map);
        Assert.DoesNotContain("StagePopup/Child/Stage: STAGE 4", map);
        Assert.Contains("StagePopup/Child/Stage: STAGE 2\nStagePopup/Child/Title: City of ruins\n" +
            "StagePopup/Child/Text: The whole city has been burned.\nStagePopup/Child/Go", map);
        // The stage 1 popup shows its title and the saved HighScore_1 of 1234, printed with
        // thousands grouping.
        Assert.Contains("StagePopup/Child/Title: Devil's forest", map);
        Assert.Contains("StagePopup/Child/Score: 1,234", map);
        // The home part starts at the first Game scene after the map, reached through Home.
        string home = map.Substring(map.IndexOf("scene Game"));
        Assert.Contains("GameScene/PathScene/PathText: A Dusty Path", home);
        Assert.Contains("scene World", home);
        // Going into stage 1 saves it as the current stage, replacing the 2 from the save.
        Assert.Equal(1L, Saved(save, "game")["currentstage"]);
        // Home from the map put the pack back, so the second embark took out the same 3 again.
        Assert.Equal(7L, Saved(save, "stores")["cured meat"]);
    }

    [Fact]
    public void J19_exploring_moves_narrates_uses_supplies_and_warns_of_danger()
    {
        // NSS tries to step north into water, then moves two tiles south. EESSSS moves six more
        // tiles, and the final N is one more step.
        string output = Explore(Save("\"cured meat\":5"),
            Then(Steps("NSS"), "show", Steps("EESSSS"), "show", Steps("N"), "show"));
        string start = output.Substring(output.IndexOf("scene World"));
        // Water starts at 10. It reads 8 after NSS, with the north step refused, and 8 - 6 = 2
        // after EESSSS, which matches one per tile moved.
        Assert.Contains("UIRoot/Camera/HUD/Panel/suppliesTable/water: water 10", start);
        Assert.Contains("UIRoot/Map/TileGrid/tile_9_7/bubble: An Outpost", start);
        Assert.DoesNotContain("The Coal Mine", start);                     // three tiles off: in the fog
        // shows[1] is the arrival show; shows[2] to shows[4] follow the three batches of steps.
        string[] shows = start.Split("UIRoot/Camera/HUD/healthCounter");
        Assert.Contains("water: water 8", shows[2]);                        // the step into water was refused
        Assert.Contains("cured meat: cured meat 4", shows[2]);
        Assert.Contains("toast: the trees yield", shows[2]);
        Assert.Contains("tile_7_10/bubble: The Iron Mine", shows[2]);
        Assert.Contains("water: water 2", shows[3]);
        Assert.Contains("toast: dangerous to be", shows[3]);
        Assert.Contains("toast: safer here", shows[4]);

        // A phone whose locale writes decimals with a comma still reads the stage data's dot decimals.
        output = InLocale("fr_FR.UTF-8", () => Explore(Save("\"cured meat\":5"), Then(Steps("EE"), "show")));
        // Two steps east reach the outpost at (9,7), and its popup title is read from the stage
        // data.
        Assert.Contains("Child/Title/Text: An Outpost", output);
    }

    [Fact]
    public void J19_scout_sees_farther_and_starvation_warns_then_kills()
    {
        // With the scout perk, the Coal Mine at (4,7), three tiles west, is already visible on
        // arrival. A single cured meat lets the hunger toasts come one batch at a time.
        string save = Save("\"cured meat\":1", perks: "{\"scout\":1}");
        // The final wait 4 has no show after it, so its output ends up in shows[4] with the death
        // and the return to the Game scene.
        string output = Explore(save, Then(Steps("SW"), "show", Steps("WW"), "show", Steps("WW"), "show", "wait 4"));
        string[] shows = output.Substring(output.IndexOf("scene World")).Split("UIRoot/Camera/HUD/healthCounter");
        Assert.Contains("tile_4_7/bubble: The Coal Mine", shows[1]);
        Assert.Contains("toast: the meat has run", shows[2]);
        Assert.Contains("toast: starvation sets", shows[3]);
        Assert.Contains("toast: the world fades", shows[4]);
        Assert.Contains("scene Game", shows[4]);
        // After death the outfit in the save is empty.
        Assert.Empty(Saved(save, "outfit", true));
    }

    [Fact]
    public void J20_outpost_loot_is_taken_one_at_a_time_and_a_full_pack_offers_the_drop_menu()
    {
        // Two cured meat, a sword and a rifle fill the pack. So looting meat at the outpost two
        // tiles east opens the drop menu instead of taking it.
        string output = Explore(Save("\"cured meat\":2,\"iron sword\":1,\"rifle\":1"),
            Then(Steps("EE"), "show", "click worldEventPopUp/Child/buttons/loot_cured meat", "wait 0.5", "show",
                "click dropMenu/Child/menu/SubPanel/Table/iron sword", "click worldEventPopUp/Child/buttons/loot_cured meat",
                "click worldEventPopUp/Child/buttons/loot_cured meat", "wait 0.5", "show",
                "click worldEventPopUp/Child/buttons/leave", Steps("WE"), "show"));
        string[] shows = output.Substring(output.IndexOf("scene World")).Split("UIRoot/Camera/HUD/healthCounter");
        // shows[2] follows EE: the outpost popup is open and its first log line is printed.
        Assert.Contains("Child/Title/Text: An Outpost\nUIRoot/Camera/worldEventPopUp/Child/descriptions/eventlog(Clone): " +
            "a ring of stakes guards a small, quiet shelter.", shows[2]);
        Assert.Contains("water: water 10", shows[2]);                       // useOutpost refilled it
        Assert.Contains("toast: water replenished", shows[3]);
        // found is the cured meat count the outpost offered. Dropping the sword makes room for two
        // more meat. So after two loots the outpost offers found - 2, and the pack carries 2 + 2 =
        // 4.
        int found = int.Parse(Regex.Match(shows[3], @"loot_cured meat/Label: cured meat\[(\d+)\]").Groups[1].Value);
        Assert.Contains("dropMenu/Child/menu/SubPanel/Table/iron sword/Label: iron sword x1", shows[3]);
        Assert.Contains("dropMenu/Child/menu/SubPanel/Table/rifle/Label: rifle x1", shows[3]);
        // The dropped sword joins the outpost's loot as a button of its own.
        Assert.Contains("buttons/loot_iron sword/Label: iron sword[1]", shows[4]);
        Assert.Contains("buttons/loot_cured meat/Label: cured meat[" + (found - 2) + "]", shows[4]);
        Assert.Contains("cured meat: cured meat 4", shows[4]);
        Assert.DoesNotContain("dropMenu", shows[4]);
        Assert.DoesNotContain("worldEventPopUp", shows[5]);                  // a used outpost opens nothing
        // Stepping west and back east returns to the outpost tile, which no longer shows its name.
        Assert.DoesNotContain("An Outpost", shows[5]);
    }

    [Fact]
    public void J20_a_destroyed_village_hands_over_the_carried_over_stores_once()
    {
        // previousstores holds every store name from Splash.storesMap at 0, except iron at 30.
        var kept = Splash.storesMap.ToDictionary(p => p.store, p => (object)(p.store == "iron" ? 30 : 0));
        string save = HostRun.NewSave(new Dictionary<string, object> { { "game", Game + ",\"highstage\":2}" },
            { "stores", "{\"compass\":1}" }, { "perks", "{\"stealthy\":1}" } },     // stealthy: no fight on the way (seed 1)
            new Dictionary<string, object> { { "outfit", "{\"cured meat\":8}" }, { "previousstores", kept } });
        // The seven steps on stage 2 end on the destroyed village, as the asserted title shows.
        string output = Run(save, Then("click Play", "wait 3", "click pathTap", "wait 2", "click EmbarkBtn", "wait 2",
            "click StageBtn2", "wait 1", "click Go", "wait 3", Steps("EEEEENN"), "show"));
        Assert.Contains("Child/Title/Text: A Destroyed Village", output);
        // The carried-over iron is added to the stores and previousstores is emptied, so a later
        // visit has nothing left to hand over.
        Assert.Equal(30L, Saved(save, "stores")["iron"]);
        Assert.Empty(Saved(save, "previousstores", true));
    }

    [Fact]
    public void J20_a_choice_needs_its_cost_and_a_cleared_mine_is_marked_and_built_at_home()
    {
        // With no torch packed, the go inside choice at the mine three tiles south is disabled.
        string output = Explore(Save("\"cured meat\":2,\"rifle\":1,\"bullets\":5"),
            Then(Steps("SSS"), "click worldEventPopUp/Child/buttons/go inside"));
        Assert.Contains("disabled worldEventPopUp/Child/buttons/go inside", output);

        // Same walk with a torch packed and leather armour kept in the stores.
        string save = Save("\"cured meat\":2,\"torch\":1,\"rifle\":1,\"bullets\":5", "\"l armour\":1");
        // Six rifle clicks, each followed by 1.2 s, flattened into one command sequence.
        var fight = Enumerable.Repeat(new[] { "click combatPopUp/Child/buttons/rifle", "wait 1.2" }, 6).SelectMany(c => c);
        output = Explore(save, Then(Steps("SSS"), "click worldEventPopUp/Child/buttons/go inside", "wait 1", fight.ToArray(),
            "wait 3", "click worldEventPopUp/Child/buttons/continue", "wait 1", "show",
            "click worldEventPopUp/Child/buttons/leave", Steps("NNN"), "wait 2"));
        // Takes the text from the last health counter line on: the final show, then the walk north
        // and the return home.
        string cleared = output.Substring(output.LastIndexOf("UIRoot/Camera/HUD/healthCounter"));
        Assert.Contains("descriptions/eventlog(Clone): the iron mine is clear.", cleared);
        // Within the map part of that show, the cleared mine no longer shows its name.
        Assert.DoesNotContain("The Iron Mine", cleared.Substring(cleared.IndexOf("UIRoot/Map")));
        // The torch was spent going inside, so it has left the supplies table.
        Assert.DoesNotContain("suppliesTable/torch", cleared);
        Assert.Contains("scene Game", cleared);
        // Back home, the cleared mine is recorded as an iron mine building.
        Assert.Equal(1L, Saved(save, "buildings")["iron mine"]);
    }
}
