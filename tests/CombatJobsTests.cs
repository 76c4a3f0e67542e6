using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static HostRun;

// Combat, going home and clearing stage 1 (J21-J23) played through the host; encounters follow RANDOM_SEED 1.
public class CombatJobsTests
{
    const string Pop = "GameScene/OutsideScene/workerView/Child/Panel/workerTable/";

    // A village with a hut; the outfit is packed from the stores (a wagon carries it), as the path tab leaves it.
    static string Save(string outfit, string stores, string perks = "{}") => HostRun.NewSave(
        new Dictionary<string, object> {
            { "game", "{\"start\":1,\"fire\":3,\"temperature\":3,\"room\":1,\"outside\":1,\"population\":2,\"openpath\":1}" },
            { "stores", "{\"wood\":100,\"compass\":1," + stores + "}" }, { "buildings", "{\"hut\":1}" }, { "perks", perks } },
        new Dictionary<string, object> { { "outfit", outfit } });

    const string Kit = "\"cured meat\":10,\"torch\":2,\"iron sword\":1,\"rifle\":1,\"bullets\":10,\"medicine\":2";
    static string Decent() => Save("{" + Kit + "}", Kit.Replace(":10,", ":20,") + ",\"wagon\":1,\"l armour\":1,\"i armour\":1,\"waterskin\":1");

    // Sword and rifle until the enemy falls, then away from the loot.
    const string SwordRifle = "click combatPopUp/Child/buttons/iron sword;wait 0.5;click combatPopUp/Child/buttons/rifle;wait 1.6";
    static readonly string Fight = string.Join(";", Enumerable.Repeat(SwordRifle, 6)) + ";click worldEventPopUp/Child/buttons/leave";

    // From the title into stage 1, then the parts: "@" moves (L R U D one tile; f runs `fight`, whose clicks are
    // refused and change nothing when no fight came up; s shows) or ";"-joined commands.
    static string Play(string save, string fight, params string[] parts)
    {
        var cmds = new List<string> { "click Play", "wait 2", "click pathTap", "wait 1", "click EmbarkBtn", "wait 2",
            "click StageBtn1", "wait 1", "click Go", "wait 2" };
        foreach (string p in parts)
            cmds.AddRange(!p.StartsWith("@") ? p.Split(';') : p.Substring(1).SelectMany(c => c == 'f' ? fight.Split(';')
                : c == 's' ? new[] { "show" } : new[] { "touch " + (c == 'L' ? "220 640" : c == 'R' ? "500 640" : c == 'U' ? "360 880" : "360 400") + " 0.1", "wait 1" }));
        return HostRun.Run(save, cmds.ToArray());
    }

    [Fact]
    public void J21_fight_by_distance_and_terrain_ammo_perks_loot_and_the_last_meds()
    {
        const string kit = "\"cured meat\":10,\"rifle\":1,\"bullets\":2,\"bolas\":1,\"medicine\":2";
        string save = Save("{" + kit + "}", kit.Replace(":10,", ":20,") + ",\"wagon\":1,\"l armour\":1,\"i armour\":1,\"waterskin\":1", "{\"boxer\":1}");
        const string c = "click combatPopUp/Child/buttons/";
        string punch = c + "fists;wait 0.4;show;wait 1.7;";
        string output = Play(save, "show;" + c + "bolas;wait 0.3;" + c + "rifle;wait 0.3;" + c + "eat;wait 0.2;show;" + punch + punch + punch + punch,
            "@DfLfLfLfLfLfLfLfRfRfRfRfRfRfRf", "show;click worldEventPopUp/Child/buttons/loot_fur;click worldEventPopUp/Child/buttons/meds",
            "wait 0.2;click worldEventPopUp/Child/buttons/meds;wait 0.2;show;click worldEventPopUp/Child/buttons/meds");
        const string battle = "UIRoot/Camera/combatPopUp/Child/battle/";
        // Forest tiles within 8 of the village hold these two.
        Assert.Matches("combatPopUp/Child/Title/Text: A (Snarling )?Beast\n", output);
        // Two bullets: the bolas and the rifle take one each, then fists are offered as no armed weapon is left.
        Assert.Contains("combatPopUp/Child/buttons/fists/Label: fists", output);
        Assert.Contains(battle + "enemy/floatText(Clone): -5", output);
        Assert.Contains(battle + "enemy/floatText(Clone): miss", output);
        Assert.Contains(battle + "enemy/floatText(Clone): -2", output);         // a boxer's punch hits twice as hard
        Assert.Contains(battle + "wanderer/floatText(Clone): +8", output);      // meat heals 8
        string won = After(output, "HUD/healthCounter");                        // the last show, after the meds
        Assert.Contains("worldEventPopUp/Child/buttons/eat/Label: eat meat", won);
        Assert.Contains("worldEventPopUp/Child/buttons/leave/Label: leave", won);
        Assert.Contains("suppliesTable/fur: fur 1", won);
        Assert.DoesNotContain("suppliesTable/medicine", won);                   // the last one used without a throw
        Assert.Contains("disabled worldEventPopUp/Child/buttons/meds", won);
    }

    [Fact]
    public void J21_a_lost_fight_loses_the_outfit_and_wakes_in_the_room()
    {
        string save = Save("{\"cured meat\":10,\"medicine\":1}", "\"cured meat\":15,\"medicine\":1,\"waterskin\":1");
        string output = Play(save, "", "@DsLsLsLsLsLsLsLsRsRsRsRsRsRsRs", "wait 30;show;click pathTap;wait 1;click supplyBtn;wait 1;show");
        Assert.Contains("combatPopUp/Child/buttons/fists/Label: fists", output); // no weapon packed
        string home = After(output, "scene Game");
        Assert.Contains("GameScene/RoomScene/RoomText", home);
        Assert.DoesNotContain("PathScene", home.Substring(0, home.IndexOf("Taps/roomTap")));  // the room tab, not the path
        const string table = "GameScene/PathScene/supplyView/Child/Panel/supplyTable/";
        Assert.Contains(table + "cured meat/name/num: 0", home);
    }

    [Fact]
    public void J22_home_banks_the_outfit_builds_found_mines_and_the_dragon_ship()
    {
        const string w = "click worldEventPopUp/Child/buttons/";
        string output = Play(Decent(), Fight, "@DfDfD", w + "go inside;wait 0.5;" + Fight, w + "continue;wait 1;" + w + "leave",
            "@RfRfUfR", w + "go inside;wait 0.5;" + Fight, w + "go deeper;wait 1;" + w + "loot_dragon herb;" + w + "leave", "@UfLfLfLfU",
            "wait 2;show;click outsideTap;wait 1;click workerBtn;wait 1;click workerTable/iron miner/child/updown/+;wait 1;show");
        Assert.Contains("native flurry dragoncave", output);
        string home = After(output, "scene Game");
        Assert.Contains("GameScene/PathScene/PathText: A Dusty Path", home);   // back on the path tab
        Assert.Contains("GameScene/Taps/shipTap/Label: ship", home);
        Assert.Contains("villageTable/iron mine/Num: 1", home);
        Assert.Contains("storesTable/dragon herb/Num: 1", home);
        Assert.Contains(Pop + "iron miner/name/num: 1", home);
        Assert.Contains(Pop + "iron miner/child/iron/Num: +1 per 10s", home);
    }

    [Fact]
    public void J23_boss_clear_scores_unlocks_the_next_stage_and_asks_once_for_a_rating()
    {
        string save = Decent();
        string output = Play(save, Fight, "@RfDfDfDfDfRfRfR", "click worldEventPopUp/Child/buttons/enter;wait 0.5;" + Fight,
            "click worldEventPopUp/Child/buttons/continue;wait 2;show;click BossClearPopup/Child/map;wait 1",
            "click BossClearPopup/Child/map;wait 2;show;click StageBtn1;wait 1;show",
            "click StagePopup/Child/Close;click StageBtn2;wait 1;click Go;wait 3", "@RfLf");
        string score = System.Text.RegularExpressions.Regex.Match(output, "BossClearPopup/Child/Score/score: (\\d+)").Groups[1].Value;
        Assert.Equal("48", score);                                               // tiles seen
        Assert.Contains("%   stage is cleared.", output);
        string rated = After(output, "native rating");
        Assert.Equal(output.IndexOf("native rating"), output.LastIndexOf("native rating"));
        Assert.DoesNotContain("scene Map", After(output, "scene World").Replace(rated, ""));  // the first tap only asks
        Assert.Contains("ScrollView/Grid/Map1/StageBtn2/Num: 2", rated);
        Assert.Contains("StagePopup/Child/Score: " + score, rated);
        System.Environment.SetEnvironmentVariable("PREFS_FILE", save);
        Engine.Reset();
        Assert.Contains("\"highstage\":2", PlayerPrefs.GetString("game", ""));
        Assert.Equal(1, EncryptedPlayerPrefs.GetInt("Star_1", 0));               // 48 of 225 tiles seen: one star
        Engine.Reset();
        // Stage 2 started from the map and came home with nothing found: 3 cured meat and 3 bullets were used on
        // stage 1, the rest of the kept pack is banked once.
        Assert.Contains("scene Game", After(output, "scene World"));
        var stores = Saved(save, "stores");
        Assert.Equal(new object[] { 17L, 1L, 1L, 17L }, new[] { "cured meat", "iron sword", "rifle", "bullets" }.Select(k => stores[k]));
    }
}
