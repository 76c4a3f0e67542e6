/*
 * Plays the ship tab and the dragon flight through HostRun and checks the text each run returns.
 * Each test builds a save whose game section already unlocks the ship, then replays a script of
 * clicks, waits, touches and show commands. The checks cut the output on a path that appears once
 * per dump, so each index is one show, counted in order. The flight test turns a fixed list of
 * dodges into timed touches, so the flight gets the same inputs on every run.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;
using static HostRun;

// The ship tab (J24) and the dragon flight (J25), played through the host.
public class ShipJobsTests
{
    /// <summary>
    /// Adds the caller's JSON fragment to fixed game fields and stores only dragon herb. The herb
    /// uses the invariant culture, so 2.5 is written as 2.5 in the JSON under any locale.
    /// </summary>
    static string Save(string game, float herb) => HostRun.NewSave(new Dictionary<string, object> {
        { "game", "{\"start\":1,\"room\":1,\"level\":3,\"fire\":4,\"temperature\":4,\"spaceShip\":1," + game + "}" },
        { "stores", "{\"dragon herb\":" + herb.ToString(CultureInfo.InvariantCulture) + "}" } });

    /// <summary>
    /// Shared opening for every test: start from the title, then switch to the ship tab, with a
    /// wait for each scene to settle.
    /// </summary>
    static readonly string[] ToShip = { "click Play", "wait 3", "click shipTap", "wait 3" };
    /// <summary>
    /// Path prefix of the dragon view rows that the show dumps print.
    /// </summary>
    const string Dragon = "GameScene/ShipScene/dragonView/";

    [Fact]
    public void J24_ship_upgrades_with_herb_and_asks_once_before_lift_off()
    {
        // With 3 herb, the four upgrade clicks below can pay for only three, which gives power 2,
        // speed 1 and herb 0 as checked.
        string save = Save("\"power\":0,\"speed\":0", 3);
        string output = Run(save, ToShip.Concat(new[] { "show", "click LiftOffBtn", "click dragonBtn", "wait 1",
            "click dragonView/powerBtn", "click dragonView/powerBtn", "click dragonView/speedBtn", "click dragonView/speedBtn",
            "wait 3", "show", "click LiftOffBtn", "wait 1", "show",
            "click questionPopUp/Child/buttons/wait", "wait 1", "show", "click LiftOffBtn", "wait 1", "show" }).ToArray());
        // The room text appears once per dump from the game scene, so shows[1] is the first show,
        // shows[2] the dump after the upgrades, and so on.
        string[] shows = output.Split("GameScene/RoomScene/RoomText");
        Assert.Contains(Dragon + "powerNum: 0\n" + Dragon + "speedNum: 0\n" + Dragon + "herbNum: 3\n", shows[1]);
        Assert.Contains("Log_2: somewhere above the debris cloud", shows[1]);
        Assert.Contains("disabled LiftOffBtn", shows[1]);                  // no power and no speed yet
        Assert.Contains(Dragon + "powerNum: 2\n" + Dragon + "speedNum: 1\n" + Dragon + "herbNum: 0\n", shows[2]);
        Assert.Contains("Log_3: not enough dragon herb\n", shows[2]);        // the fourth upgrade is refused
        Assert.Contains("native achieve 5", shows[2]);
        Assert.Contains("Camera/questionPopUp/Child/Title: Ready to Leave?", shows[2]);
        Assert.Contains("questionPopUp/Child/buttons/fly/Label: lift off", shows[2]);
        Assert.Contains("questionPopUp/Child/buttons/wait/Label: linger", shows[2]);
        Assert.DoesNotContain("questionPopUp", shows[3] + shows[4]);       // linger leaves nothing to see
        // One occurrence of the title splits the output into two pieces, so the question came up
        // only on the first lift-off click.
        Assert.Equal(2, output.Split("Ready to Leave?").Length);                // asked once
        // After lingering, the third lift-off click goes straight to space without asking again.
        Assert.Contains("scene Space", shows[4]);
    }

    [Fact]
    public void Ship_refuses_upgrades_past_ten_and_lift_off_waits_its_cooldown_after_the_village()
    {
        // Both flags are set, so the first lift-off click flies at once, and both stats already
        // sit at the cap of 10.
        string save = Save("\"power\":10,\"speed\":10,\"seenWarning\":1,\"seenDragonCave\":1", 5);
        // The run flies, pauses into the village, and tries to lift off again 12 s after coming
        // back.
        string output = Run(save, ToShip.Concat(new[] { "click dragonBtn", "wait 1", "click dragonView/powerBtn",
            "click dragonView/speedBtn", "wait 3", "show", "click LiftOffBtn", "wait 1", "click pauseBtn", "click Pause/village",
            "wait 11", "click LiftOffBtn", "wait 1", "show", "wait 110", "click LiftOffBtn", "wait 1", "show" }).ToArray());
        string[] shows = output.Split("GameScene/RoomScene/RoomText");
        Assert.Contains(Dragon + "powerNum: 10\n" + Dragon + "speedNum: 10\n" + Dragon + "herbNum: 5\n", shows[1]);
        Assert.Contains("Log_2: max 10 is allowed\nGameScene/LogView/LogPanel/QuestTable/Log_3: max 10 is allowed\n", shows[1]);
        Assert.Contains(Dragon + "powerNum: 10\n", shows[2]);             // the village keeps the upgrades
        // back is the last return to the game, shown is the dump made 12 s later (wait 11 plus
        // wait 1), and flown is the last entry to space; this order shows that click did not fly.
        int back = output.LastIndexOf("scene Game"), shown = output.IndexOf("RoomText", back), flown = output.LastIndexOf("scene Space");
        Assert.True(back < shown && shown < flown);                          // 12 s after the return: still cooling
        // Two entries to space: the first lift-off, and the one after the 110 s wait.
        Assert.Equal(3, output.Split("scene Space").Length);
    }

    [Fact]
    public void Flight_crash_resets_the_ship_and_returns_to_the_ship_tab()
    {
        // No herb and low stats, and the 40 s wait lets the flight end on its own.
        string save = Save("\"power\":2,\"speed\":1,\"seenWarning\":1,\"seenDragonCave\":1", 0);
        string output = Run(save, ToShip.Concat(new[] { "click LiftOffBtn", "wait 40", "show" }).ToArray());
        Assert.Contains("scene Space", output);
        // Everything after the last native leader4 call must show the return to the game with both
        // ship stats back at zero.
        string back = output.Substring(output.LastIndexOf("native leader4"));
        Assert.Contains("scene Game", back);
        Assert.Contains(Dragon + "powerNum: 0\n" + Dragon + "speedNum: 0\n", back);
    }

    // A seeded run's dodges: tenths of a second to wait, then a touch at screen x held for n frames.
    const string Dodges =
        "81:370:3 75:420:3 87:370:3 1:320:3 9:300:3 23:370:3 50:450:3 16:380:3 25:540:4 6:640:3 31:550:3 15:630:3 " +
        "30:530:3 15:600:3 44:610:3 14:510:3 16:580:3 9:620:3 1:440:4 7:330:3 5:220:3 5:280:3 8:420:3 20:500:3 11:370:3 " +
        "34:440:3 39:520:3 25:430:3 12:530:3 24:450:3 11:570:3 12:650:3 47:550:3 25:500:3 6:460:3 2:270:4 19:180:3 " +
        "10:100:3 10:640:9 5:550:3 2:450:3 10:360:3 10:290:3 9:200:3 10:90:3 13:280:4 18:490:4 6:580:3 9:510:3 1:530:3 " +
        "7:570:3 3:510:3 4:390:3 13:290:3 14:130:4 8:390:6 7:310:3 9:360:3 5:390:3 7:400:3 2:500:3 9:650:4 16:560:3 " +
        "2:550:3 5:450:3 7:320:3 8:250:3 7:330:3 16:440:3 7:560:3 3:640:3 19:420:4 1:200:4 12:120:3 7:160:3 13:80:3 " +
        "1:600:9 11:520:3 6:430:3 7:330:3 6:430:3 13:340:3 6:240:3 6:340:3 2:330:3 1:510:4 11:420:3 3:500:3 2:430:3 " +
        "3:350:3 4:330:3 1:240:3 18:290:3 1:360:3 6:460:3 6:470:3 3:310:4 1:210:3 6:130:3 17:260:3 2:340:3 6:540:4 " +
        "6:630:3 1:450:4 2:420:3 1:590:4 9:390:4 17:470:3 5:580:3 20:540:3 1:570:3 4:660:3 7:430:6 4:340:3 6:410:3 " +
        "2:400:3 3:310:3 9:110:4 3:280:4 5:370:3 6:200:4 6:110:3 6:210:3 6:110:3 6:290:4 6:200:3 2:120:3 3:500:7 " +
        "11:570:3 6:660:3 6:450:4 6:350:3 6:580:6 5:540:3 6:440:3 6:360:3 6:450:3 6:380:3 6:460:3 6:390:3 5:360:3 " +
        "3:240:3 11:260:3 5:460:4 6:380:3 6:210:4 3:140:3 15:90:3 6:160:3 4:210:3 1:460:6 5:550:3 6:490:3 3:540:3 " +
        "1:540:3 1:540:3 1:540:3 1:540:3";

    [Fact]
    public void J25_flight_steers_fires_climbs_and_ends_at_the_title()
    {
        string save = Save("\"power\":10,\"speed\":10,\"seenWarning\":1,\"seenDragonCave\":1", 0);
        // The two dumps 3 s apart, before and during the pause, feed the paused comparison below.
        var commands = ToShip.Concat(new[] { "click LiftOffBtn", "wait 2", "show", "click pauseBtn", "wait 3", "show", "click Pause/resume" }).ToList();
        foreach (string d in Dodges.Split(' '))
        {
            int[] n = d.Split(':').Select(int.Parse).ToArray();
            // A zero wait is skipped, and otherwise tenths become seconds, so 81 gives wait 8.1.
            if (n[0] > 0) commands.Add("wait " + (n[0] / 10.0).ToString(CultureInfo.InvariantCulture));
            // The hold time is the frame count at 30 a second less half a frame, so 370:3 becomes
            // touch 370 300 with (3 - 0.5) / 30, about 0.083 s. The y value is always 300.
            commands.Add("touch " + n[1] + " 300 " + ((n[2] - 0.5) / 30).ToString(CultureInfo.InvariantCulture));
            commands.Add("show");
        }
        // The last 40 s let the flight finish and return to the title.
        commands.AddRange(new[] { "wait 40", "show" });
        string output = Run(save, commands.ToArray());
        // Each piece starts with a score value, and its next line is compared too. shows[1] is the
        // dump before the pause and shows[2] the dump during it.
        string[] shows = output.Split("SpaceScene/UI/scoreNum: ");
        Assert.Equal(shows[1].Split('\n').Take(2), shows[2].Split('\n').Take(2));   // paused: score and meter stand still
        Assert.Contains("Pause/resume/Label: resume\nPause/village/Label: village", shows[2]);
        // shows[3] is the first dump after resume, so the pause panel must be gone.
        Assert.DoesNotContain("Pause/", shows[3]);
        foreach (string title in new[] { "Goblin Island", "Ice Mountain", "Ice Volcano" })
            Assert.Contains("SpaceScene/UI/Title: " + title, output);
        Assert.Contains("native flurry episode&4", output);
        Assert.Contains("native achieve 10", output);                        // kills lift the score past 4000
        // ending starts at the native game-end call, and the final score and meter are read from
        // it.
        string ending = output.Substring(output.IndexOf("native flurry gameend"));
        int score = int.Parse(ending.Split("score for this game ")[1].Split('\n')[0]);
        Assert.True(score > 4000);
        string meter = ending.Split("SpaceScene/UI/MoveMeter: ")[1].Split('\n')[0];
        // The meter is printed with thousands separators, hence AllowThousands. 800 × 175 =
        // 140,000.
        Assert.True(int.Parse(meter, NumberStyles.AllowThousands, CultureInfo.InvariantCulture) > 800 * 175);   // 800 a second
        // The run's text, cut before the Reset lines, must end on the title with its play label.
        Assert.EndsWith("scene Title\nSplash/Play/Label: play", ending.Substring(0, ending.IndexOf("\nSplash/Reset")));
    }
}
