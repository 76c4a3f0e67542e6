/*
 * Drives GameManager and Timer directly, without scripted commands. Restart points PREFS_FILE at a
 * save file and resets Engine. GameManager.Instance is then a new object that loads only from that
 * file. Each test starts from a fresh HostRun.NewSave, and the restart test shows that whatever
 * was written survives into the next instance.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The rules GameManager and Timer carry for the jobs, in process on a fresh save.
public class GameManagerTests
{
    // A program start on the save: everything of the last run is gone but the prefs file.
    static GameManager Restart(string save)
    {
        // Set before the Reset, and before Instance is read, so the new manager loads this save.
        System.Environment.SetEnvironmentVariable("PREFS_FILE", save);
        Engine.Reset();
        return GameManager.Instance;
    }

    [Fact]
    public void Getters_give_zero_for_a_missing_key_without_adding_it()
    {
        GameManager gm = Restart(HostRun.NewSave());
        // A missing key reads as zero: an int for game, buildings and character, and a float for
        // stores and outfit. The reads leave every dictionary without the key.
        Assert.Equal(0, gm.getGame("nope"));
        Assert.Equal(0f, gm.getStore("nope"));
        Assert.Equal(0f, gm.getOutfit("nope"));
        Assert.Equal(0, gm.getBuilding("nope"));
        Assert.Equal(0, gm.getCharacter("nope"));
        Assert.False(gm.game.ContainsKey("nope") || gm.stores.ContainsKey("nope") || gm.outfit.ContainsKey("nope")
            || gm.buildings.ContainsKey("nope") || gm.character.ContainsKey("nope"));
    }

    [Fact]
    public void AddStolen_takes_only_what_the_store_holds_and_records_it()
    {
        GameManager gm = Restart(HostRun.NewSave());
        gm.addStore("wood", 4);
        gm.addStore("fur", 10);
        // Amounts are negative takes. Wood asks for 10 but only 4 are held, so 4 are taken. Fur
        // gives 3 of its 10, leaving 7. Meat was never held, so it is neither taken nor added as a
        // key. stolen records the positive amounts actually taken.
        gm.addStolen(new Dictionary<string, float> { { "wood", -10 }, { "fur", -3 }, { "meat", -5 } });
        Assert.Equal(0f, gm.getStore("wood"));
        Assert.Equal(7f, gm.getStore("fur"));
        Assert.False(gm.stores.ContainsKey("meat"));
        Assert.Equal(new Dictionary<string, float> { { "wood", 4 }, { "fur", 3 } }, gm.stolen);
    }

    [Fact]
    public void Timer_stops_from_inside_its_callback()
    {
        GameManager gm = Restart(HostRun.NewSave());
        int calls = 0;
        // Declared before the lambda so the callback can stop the very Timer that runs it.
        Timer timer = null;
        // Repeats every 1 s. Over 5 s it would fire about five times, so exactly 2 calls shows
        // that Stop works from inside the callback.
        timer = new Timer(1f, true, () => { if (++calls == 2) timer.Stop(); });
        gm.StartCoroutine(timer.Start());
        for (float t = 0; t < 5f; t += Engine.FrameTime) Engine.Step();
        Assert.Equal(2, calls);
        Assert.True(timer.getStop());
    }

    [Fact]
    public void A_saved_state_reads_back_after_a_restart()
    {
        string save = HostRun.NewSave();
        GameManager gm = Restart(save);
        gm.setGame("music", 0);
        gm.setGame("highstage", 4);
        gm.addStore("wood", 12);
        gm.addOutfit("cured meat", 3);
        gm.addPerk("boxer");
        gm.addWoker("hunter", 2);
        gm.addBuilding("trap", 1);
        gm.addCharacter("punches", 7);
        gm.addStore("fur", 5);
        gm.addStolen(new Dictionary<string, float> { { "fur", -2 } });
        // Written to the encrypted prefs directly rather than through GameManager, yet it still
        // comes back as Launguage.
        EncryptedPlayerPrefs.SetString("Launguage", "French");

        GameManager again = Restart(save);
        Assert.NotSame(gm, again);
        Assert.Equal(0, again.getGame("music"));
        // music 0 is applied on load as a muted BgAudio.
        Assert.True(again.BgAudio.mute);
        Assert.Equal(4, again.highstage);
        Assert.Equal(12f, again.getStore("wood"));
        Assert.Equal(3f, again.getOutfit("cured meat"));
        Assert.Equal(1, again.perks["boxer"]);
        Assert.Equal(2, again.workers["hunter"]);
        Assert.Equal(1, again.getBuilding("trap"));
        Assert.Equal(7, again.getCharacter("punches"));
        // Of the 5 fur, 2 were taken, so 2 is recorded as stolen.
        Assert.Equal(2f, again.stolen["fur"]);
        Assert.Equal("French", again.Launguage);
    }

    [Fact]
    public void GetString_falls_back_to_the_key()
    {
        GameManager gm = Restart(HostRun.NewSave());
        Assert.Equal("play", gm.getString("play"));
        gm.Launguage = "French";
        // lanuageInit reloads the strings for the language just set. Before it, "play" read back
        // as its own key.
        gm.lanuageInit();
        Assert.Equal("jouer", gm.getString("play"));
        Assert.Equal("no such line", gm.getString("no such line"));
    }
}
