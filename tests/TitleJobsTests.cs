/*
 * Plays the title and intro through HostRun. Each test starts from a fresh or seeded save, replays
 * title clicks, then checks the dumped text, the native calls and the saved game fields. Some
 * tests run twice on one save, to show that a choice made in the first run is read back in the
 * second.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static HostRun;

// Title and intro jobs (J1-J6) played through the host.
public class TitleJobsTests
{
    /// <summary>
    /// A save already past the intro, with music and effects on, so Play goes straight to the game.
    /// </summary>
    static readonly Dictionary<string, object> Started = new Dictionary<string, object> { { "game", "{\"start\":1,\"music\":1,\"effect\":1}" } };

    [Fact]
    public void J01_title_opens_and_play_goes_to_intro_or_game()
    {
        // A fresh save has no start flag, so Play leads to the intro.
        string output = Run(HostRun.NewSave(), "wait 2", "show", "click Play", "wait 0.1");
        Assert.StartsWith("scene Title", output);
        Assert.Contains("Splash/Play/Label: play", output);
        Assert.Contains("scene Intro", output);

        output = Run(HostRun.NewSave(Started), "click Play", "wait 0.5", "click homeBtn", "wait 0.5", "show", "click Play", "wait 0.1");
        // Splitting gives one more piece than there are occurrences. Two entries to the game are
        // expected, one for each Play click.
        Assert.Equal(2, output.Split("scene Game").Length - 1);
        // Searching from index 5 skips the title scene at the very start and checks the one
        // reached through homeBtn.
        Assert.Contains("scene Title\nSplash/Play/Label: play", output.Substring(output.IndexOf("scene Title", 5)));
        Assert.DoesNotContain("scene Intro", output);
    }

    [Fact]
    public void J02_reset_asks_then_wipes_and_keeps_reduced_stores()
    {
        // On a fresh save, Reset has nothing to wipe and reports itself inactive.
        Assert.Contains("inactive Reset", Run(HostRun.NewSave(), "click Reset"));

        string save = HostRun.NewSave(new Dictionary<string, object> {
            { "game", "{\"start\":1,\"music\":0,\"effect\":1}" }, { "stores", "{\"wood\":90,\"rifle\":2,\"bullets\":50}" } });
        // The first Reset is answered No and the second Yes. A third, after the wipe, must be
        // inactive.
        string output = Run(save, "click Reset", "show", "click ReStartPopUp/Child/No", "click Reset", "click ReStartPopUp/Child/Yes",
            "wait 0.1", "show", "click Reset", "click Play", "wait 0.1");
        Assert.Contains("Splash/ReStartPopUp/Child/Label: restart the game?", output);
        // Two pieces mean the reset reached native exactly once, after Yes.
        Assert.Equal(2, output.Split("native flurry reset").Length);
        string after = output.Substring(output.IndexOf("native flurry reset"));
        Assert.DoesNotContain("Reset/Label", after);
        Assert.DoesNotContain("ReStartPopUp", after);
        Assert.Contains("inactive Reset", after);
        Assert.Contains("scene Intro", after);

        // The wipe drops start but keeps the music setting of 0.
        Assert.False(Saved(save, "game").ContainsKey("start"));
        Assert.Equal(0L, Saved(save, "game")["music"]);
        var previous = Saved(save, "previousstores", true);
        // previousstores holds one entry per known store. Wood must land between 10 and 90, and
        // wood or bullets must be lower than before.
        Assert.Equal(Splash.storesMap.Count, previous.Count);
        Assert.InRange(System.Convert.ToSingle(previous["wood"]), 10f, 90f);
        Assert.True(System.Convert.ToSingle(previous["wood"]) < 90f || System.Convert.ToSingle(previous["bullets"]) < 50f);
    }

    [Fact]
    public void J03_sound_toggles_are_saved_and_read_back()
    {
        string save = HostRun.NewSave();
        // Music and Effect are both turned off. Music is clicked again after the popup closes, and
        // it must then be inactive and stay saved as 0.
        string output = Run(save, "click sound", "wait 0.1", "show", "click Music", "click Effect", "click Soundpopup/Child/Close", "show", "click Music");
        Assert.Contains("Splash/Soundpopup/Child/Music/Label: music", output);
        Assert.Contains("inactive Music", output);
        Assert.Equal(0L, Saved(save, "game")["music"]);
        Assert.Equal(0L, Saved(save, "game")["effect"]);

        // A second run on the same save turns music back on, while effect stays off.
        Run(save, "click sound", "wait 0.1", "click Music");
        Assert.Equal(1L, Saved(save, "game")["music"]);
        Assert.Equal(0L, Saved(save, "game")["effect"]);
    }

    [Fact]
    public void J04_language_choice_translates_and_is_kept()
    {
        string save = HostRun.NewSave();
        string output = Run(save, "click Settings", "show", "click French", "show");
        // Text up to the English language label is the dump made before French was chosen.
        string before = output.Substring(0, output.IndexOf("Launguagetext: english"));
        Assert.Contains("Splash/Play/Label: play", before);
        string after = output.Substring(output.LastIndexOf("Splash/Play/Label"));
        Assert.StartsWith("Splash/Play/Label: jouer", after);
        Assert.Contains("Splash/settingPopup/Child/Launguagetext: français", after);
        Assert.Contains("Splash/settingPopup/Child/Close/Label: fermer", after);

        // The second run starts in French, read from the save, then switches back to English.
        output = Run(save, "show", "click sound", "wait 0.1", "show", "click Soundpopup/Child/Close", "click Settings", "show",
            "click English", "click settingPopup/Child/Close", "click sound", "wait 0.1", "show");
        Assert.Contains("scene Title\nSplash/Play/Label: jouer", output);
        Assert.Contains("Launguagetext: français", output);
        // The sound popup, shown in French and hidden during the switch back, reads English when shown again.
        Assert.Equal(new[] { "musique", "music" }, Values(output, "Splash/Soundpopup/Child/Music/Label"));
    }

    [Fact]
    public void J05_achievements_and_leaderboard_reach_native()
    {
        string output = Run(HostRun.NewSave(), "click achivement", "click leaderboard", "click World");
        Assert.Contains("native achievements \nnative leaderboards \ninactive World", output);
    }

    [Fact]
    public void J06_story_then_two_strokes_reach_the_hut()
    {
        string save = HostRun.NewSave();
        // One tap on the background, then wait 29, lets the story reach the hut log.
        string output = Run(save, "click Play", "wait 1", "click BgBtn", "show", "wait 29", "show");
        Assert.Contains("stroyText: Dark Island has been infiltrated by the dark.\\n", output);
        Assert.Contains("First of all, you should need to find a house to stay in.", output);
        Assert.Contains("Log_1: for the time being, I should hide here.", output);
        Assert.DoesNotContain("stroyText", output.Substring(output.IndexOf("Log_1")));
        // seenstroy is saved once the story has been shown.
        Assert.Equal(1L, Saved(save, "game")["seenstroy"]);

        // Skip, then three strokes: the second comes while cooling and is refused. The third,
        // after more waiting, brings the "there is a" log.
        output = Run(HostRun.NewSave(), "click Play", "wait 1", "show", "click SkipBtn", "wait 4", "click rowBtn", "wait 1",
            "click rowBtn", "wait 10", "show", "click rowBtn", "wait 10.5", "show", "wait 3", "show");
        Assert.Contains("IslandScene/Story/SkipBtn/Label: skip", output);
        Assert.Contains("Log_2: the boat is moving.\nIslandScene/rowBtn", output);   // the stroke while cooling was refused
        Assert.True(output.IndexOf("there is a") > output.IndexOf("Log_3"));        // one stroke's cooldown reached nothing
        Assert.Contains("Log_3: the boat is moving.\nIslandScene/Log/QuestTable/Log_4: there is a", output);
        // Reaching the island sends achievement 1 just before the game scene.
        Assert.Contains("native achieve 1\nscene Game", output);
        Assert.Contains("GameManager/achievement: there is a dark island.", output);
    }
}
