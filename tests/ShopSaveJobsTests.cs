/*
 * Checks the shop and the saving of state across runs. Tests build a save with HostRun.NewSave,
 * replay clicks, and read both the text dumps and the saved sections through Saved. The restart
 * test runs twice on one save, and the second run only looks and enters. Equal outside views and
 * equal saved sections between the two runs therefore show what was written and read back.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static HostRun;

// The shop (J26) and the saved state across a restart (J27), played through the host.
public class ShopSaveJobsTests
{
    /// <summary>
    /// Row path prefix of the material tab, used for both clicks and checks.
    /// </summary>
    const string Table = "Shop_Popup/MaterialTap/Table/";

    [Fact]
    public void J26_shop_turns_crystals_into_materials_and_billing_answers_unpaid()
    {
        // At 10 crystals a purchase, 20 pays for wood and fur and leaves none for the third click.
        string save = HostRun.NewSave(new Dictionary<string, object> {
            { "game", "{\"start\":1,\"goldnum\":20}" }, { "stores", "{\"wood\":10,\"fur\":3}" } });
        string output = Run(save, "click shop", "wait 0.1", "show",
            "click " + Table + "wood/Btn", "click " + Table + "fur/Btn", "wait 4", "show",
            "click " + Table + "fur/Btn", "wait 0.1", "show",
            "click YesNoPopUp/Child/Yes", "wait 0.1", "click Shop_Popup/GoldTap/item2/Btn", "show", "wait 1", "show");
        // Text before the first native line holds only the dump made when the shop opened.
        string opened = output.Substring(0, output.IndexOf("native"));
        Assert.Contains("Splash/Shop_Popup/GoldNum: 20\n", opened);
        Assert.Contains(Table + "wood/Btn/Label: x -10", opened);
        Assert.DoesNotContain(Table + "meat/", opened);            // rows only for stores that exist
        Assert.Contains("Splash/Shop_Popup/GoldNum: 0\n", output);  // 20 covers two prices of 10 exactly
        // 10 wood plus 500 bought gives 510, and fur is 3 plus 200, giving 203.
        Assert.Contains(Table + "wood/curNum: 510", output);
        Assert.Contains(Table + "fur/curNum: 203", output);
        Assert.Contains("YesNoPopUp/Child/Label: not enough crystals. Do you want to buy crystals?", output);
        Assert.Contains("native BILLING crystal_550", output);
        // Two pieces mean exactly one waiting line, and the billing call comes before it.
        string[] waiting = output.Split("GoldTap/Waiting: waiting");   // shown once, after the call
        Assert.Equal(2, waiting.Length);
        Assert.Contains("native BILLING", waiting[0]);
        // After the billing answer, gold is still 0, item2 shows its 550 again and the waiting
        // mark is gone.
        string answered = After(output, "Splash/Shop_Popup/GoldNum");
        Assert.StartsWith("Splash/Shop_Popup/GoldNum: 0\n", answered);
        Assert.Contains("GoldTap/item2/name: 550", answered);
        Assert.DoesNotContain("Waiting", answered);

        // From the game: the stores view behind the shop shows the bought wood at once.
        save = HostRun.NewSave(new Dictionary<string, object> {
            { "game", "{\"start\":1,\"goldnum\":10}" }, { "stores", "{\"wood\":10,\"fur\":3}" } });
        output = Run(save, "click Play", "wait 3", "click shopBtn", "wait 0.1", "click " + Table + "wood/Btn", "click " + Table + "fur/Btn",
            "wait 4", "show", "click YesNoPopUp/Child/No", "click Shop_Popup/CloseBtn", "wait 0.1", "show");
        // Everything before the last room text dump is the show made while the shop was still
        // open.
        string shop = output.Substring(0, output.LastIndexOf("GameScene/RoomScene/RoomText"));
        Assert.Contains("storesTable/wood/Num: 510", shop);
        Assert.Contains("storesTable/fur/Num: 3", shop);
        Assert.Contains("Camera/Shop_Popup/YesNoPopUp/Child/Label", shop);
        Assert.DoesNotContain("Shop_Popup", After(output, "GameScene/RoomScene/RoomText"));
    }

    /// <summary>
    /// Collects the outside scene lines from start up to the next map scene, so two runs can be
    /// compared line for line.
    /// </summary>
    static string[] Outside(string output, int start) => System.Array.FindAll(
        output.Substring(start).Split("scene Map")[0].Split('\n'), l => l.StartsWith("GameScene/OutsideScene/"));

    [Fact]
    public void J27_the_whole_state_survives_a_restart()
    {
        // The second dictionary seeds HighScore_1, which comes back later as the stage score
        // 1,234.
        string save = HostRun.NewSave(new Dictionary<string, object> {
            { "game", "{\"start\":1,\"goldnum\":100,\"fire\":2,\"temperature\":2,\"population\":3,\"highstage\":3,\"currentstage\":2}" },
            { "stores", "{\"wood\":300,\"cured meat\":10,\"compass\":1}" }, { "buildings", "{\"trap\":2,\"hut\":1,\"lodge\":1}" },
            { "workers", "{\"hunter\":1}" }, { "perks", "{\"boxer\":1}" }, { "character", "{\"starved\":1}" },
            { "stolen", "{\"wood\":4}" } }, new Dictionary<string, object> { { "HighScore_1", 1234 } });
        string first = Run(save, "click sound", "wait 0.1", "click Music", "click Close", "click Settings", "wait 0.1",
            "click French", "click Close", "click Play", "wait 3", "click shopBtn", "wait 0.1", "click " + Table + "wood/Btn",
            "click Shop_Popup/CloseBtn", "click outsideTap", "wait 1", "click workerBtn", "wait 0.5",
            "click workerTable/hunter/child/updown/+", "click workerView/Close", "click pathTap", "wait 1", "click supplyBtn",
            "wait 0.5", "click supplyTable/cured meat/child/updown/+", "click supplyView/Close", "click EmbarkBtn", "wait 2",
            "click StageBtn1", "wait 0.5", "click StagePopup/Child/Go", "wait 3", "touch 360 540 0.1", "wait 1", "touch 360 740 0.1",
            "wait 3", "click outsideTap", "wait 1", "click workerBtn", "wait 0.5", "show");
        string[] before = Outside(first, first.LastIndexOf("scene Game"));
        Assert.Contains(before, l => l.Contains("storesTable/wood/Num: 80"));   // 300 + 500 bought, + a worker's tick
        Assert.Contains("GameScene/OutsideScene/workerView/Child/Panel/workerTable/hunter/name/num: 2", before);
        // The saved sections are captured after the first run, and the second run must leave them
        // unchanged.
        var game = Saved(save, "game"); var character = Saved(save, "character"); var stolen = Saved(save, "stolen");
        Assert.Equal(0L, game["music"]);
        // currentstage was 2 in the save and becomes 1 after entering stage 1.
        Assert.Equal(1L, game["currentstage"]);

        string second = Run(save, "show", "click Play", "wait 3", "click outsideTap", "wait 1", "click workerBtn", "wait 0.5", "show",
            "click pathTap", "wait 1", "show", "click EmbarkBtn", "wait 2", "click StageBtn1", "wait 0.5", "show",
            "click StagePopup/Child/Go", "wait 3", "show");
        // The French chosen in the first run is read back at the title.
        Assert.Contains("scene Title\nSplash/Play/Label: jouer", second);
        Assert.Equal(before, Outside(second, second.IndexOf("scene Game")));
        Assert.Contains("GameScene/PathScene/Inventory/Items/ItemsTable/perks/perksView/perksPanel/perksTable/boxer/Title: boxer", second);
        // A highstage of 3 opens stage buttons up to 3 and no further.
        Assert.Contains("ScrollView/Grid/Map1/StageBtn3/Num: 3", second);
        Assert.DoesNotContain("StageBtn4/Num", second);
        Assert.Contains("StagePopup/Child/Score: 1,234", second);
        // The stage's revealed tiles come back: the mine seen on the first trip shows on arrival.
        Assert.Contains("UIRoot/Map/TileGrid/tile_7_10/bubble: The Iron Mine", second.Substring(second.IndexOf("scene World")));
        Assert.Equal(game, Saved(save, "game"));
        Assert.Equal(character, Saved(save, "character"));
        Assert.Equal(stolen, Saved(save, "stolen"));
    }
}
