/*
 * Plays the room jobs through HostRun.Run, with Save writing a started game plus any extra game
 * keys, stores, buildings and perks. Room, Stores and Rows are printed path prefixes joined to
 * read single values, and Builder is the common set of game keys for a warm room with the builder
 * in. Last reads the newest printed value for a path. Count counts printed lines whose value after
 * ": " equals a text exactly, so a longer line that contains the text is not counted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static HostRun;

// Room jobs (J7-J12): fire and warmth, the stranger and builder, tabs, build/craft, buy, score and home, through the host.
public class RoomJobsTests
{
    const string Room = "GameScene/RoomScene/";
    const string Stores = "Inventory/Items/ItemsTable/stores/storesView/storesPanel/storesTable/";
    const string Rows = Room + "builderView/Child/Panel/builderTable/";
    const string Traps = "builder says she can make traps to catch any creatures might still be alive out there";

    // A started game; JSON written with ' for ".
    static string Save(string game, string stores, string buildings = "{}", string perks = "{}")
    {
        return HostRun.NewSave(new Dictionary<string, object> {
            { "game", ("{'start':1" + game + "}").Replace('\'', '"') }, { "stores", stores.Replace('\'', '"') },
            { "buildings", buildings.Replace('\'', '"') }, { "perks", perks.Replace('\'', '"') } });
    }

    /// <summary>
    /// Appended after the opening {'start':1: a lit room with the outside opened and the builder
    /// in.
    /// </summary>
    const string Builder = ",'room':1,'level':4,'temperature':3,'fire':3,'outside':1,'builder':1";

    static string Last(string output, string path)
    {
        // LastOrDefault gives null when the path was never printed, so an equality assert on it
        // fails rather than throwing.
        return Values(output, path).LastOrDefault();
    }

    static int Count(string output, string text)
    {
        // Lines without ": " are skipped, and the value is everything after the first ": ".
        return output.Split('\n').Where(l => l.Contains(": ")).Select(l => l.Substring(l.IndexOf(": ") + 2)).Where(l => l == text).Count();
    }

    [Fact]
    public void J07_fire_and_warmth()
    {
        // Shows before lighting, about 130 s after stoking, and 190 s after that.
        string output = Run(Save("", "{'wood':20}"), "click Play", "wait 2", "show", "click lightBtn", "wait 9",
            "click stokeBtn", "click stokeBtn", "wait 130", "show", "wait 190", "show");
        Assert.Equal("A Dark Room", Values(output, Room + "RoomText").First());
        // Light 5 and one stoke 1 (the second tap falls in the cooldown), then the forest's 4.
        Assert.Equal("18", Last(output, Room + Stores + "wood/Num"));
        // 20 - 5 - 1 + 4 = 18 wood, and the room title has turned firelit.
        Assert.Equal("A Firelit Room", Last(output, Room + "RoomText"));
        Assert.Equal("stoke fire", Last(output, Room + "stokeBtn/Label"));
        // The room tab label is printed in each show, so splitting on it separates the shows. The
        // quest log lines of the piece at Length - 2 are joined with | so that StartsWith and
        // EndsWith check the message order.
        string[] shows = output.Split("GameScene/Taps/roomTap/Label: room\n");
        string log = string.Join("|", shows[shows.Length - 2].Split('\n').Where(l => l.Contains("QuestTable/Log_")).Select(l => l.Substring(l.IndexOf(": ") + 2)));
        Assert.StartsWith("the room is freezing|the fire is dead|the fire is burning|the light from the fire spills from the windows, out into the dark|the fire is roaring|the room is cold", log);
        Assert.Contains("|the room is mild|the room is warm|", log);
        Assert.Contains("|the room is hot|", log);
        // 300 s after the stoke the fire cools one step, and the room follows.
        Assert.EndsWith("|the fire is burning|the room is warm", log);

        // A save with the fire lit opens as a firelit room.
        output = Run(Save(",'room':1,'level':3,'fire':4,'temperature':4", "{'wood':50}"), "click Play", "wait 1", "show");
        // Only one RoomText is printed, so the room never reads as dark first.
        Assert.Equal(new[] { "A Firelit Room" }, Values(output, Room + "RoomText"));
    }

    [Fact]
    public void J08_stranger_and_builder_income_also_after_a_new_load()
    {
        // The builder is absent from this save, so the wood counts follow the stranger's arrival
        // and the income that comes after it.
        string save = Save(",'room':1,'level':3,'temperature':3,'fire':3,'outside':1", "{'wood':40}");
        string output = Run(save, "click Play", "wait 2", "click outsideTap", "wait 1", "click roomTap", "wait 25", "show",
            "click homeBtn", "wait 1", "click Play", "wait 25", "show");
        Assert.Contains("the stranger is standing by the fire. she says she can help. says she builds things.", output);
        var wood = output.Split('\n').Where(l => l.StartsWith(Room + Stores + "wood/Num: ")).ToList();
        // 40 + 4 after the first 25 s, and 4 more in the 25 s after going home and loading Game
        // again. So the income neither stops nor doubles.
        Assert.EndsWith(": 44", wood[0]);
        Assert.EndsWith(": 48", wood[1]);
    }

    [Fact]
    public void J08_builder_stokes_a_low_fire()
    {
        // Fire 2 and temperature 2 are the low state the builder reacts to within 303 s.
        string output = Run(Save(",'room':1,'level':4,'temperature':2,'fire':2,'outside':1,'builder':1", "{'wood':40}"),
            "click Play", "wait 303", "show");
        // .* does not cross a newline, so the flickering line must be the line right after the
        // builder's stoke.
        Assert.Matches(new Regex(@"Log_\d+: builder stokes the fire\n.*Log_\d+: the fire is flickering\n"), output);
    }

    [Fact]
    public void J09_tabs_inventory_and_new_marker()
    {
        // spaceShip 1 adds the ship tab and the scout perk shows on the path tab. The waterskin
        // and bone spear are items the room stores should not list.
        string output = Run(Save(Builder + ",'spaceShip':1", "{'wood':50,'bone spear':2,'compass':1,'waterskin':1}", "{'trap':1}", "{'scout':1}"),
            "click Play", "wait 2", "show", "click InvenArrow", "wait 1", "show", "click InvenArrow", "wait 1",
            "click pathTap", "wait 1", "show", "click shipTap/newObject", "click shipTap", "wait 1", "click shipTap/newObject", "show");
        // Splitting on the ship tab label gives the room show, the show after the inventory arrow,
        // the path show and the ship show.
        string[] parts = output.Split("GameScene/Taps/shipTap/Label: ship\n");
        const string Items = "/Inventory/Items/ItemsTable/";
        Assert.Contains(Room + Items.Substring(1) + "village/villageView/villagePanel/villageTable/trap/Num: 1", parts[0]);
        Assert.Contains(Room + Stores + "compass/Num: 1", parts[0]);
        Assert.DoesNotContain("waterskin", parts[0]);
        Assert.DoesNotContain("bone spear", parts[0]);
        // The first arrow click hides the inventory, so the second piece prints no items.
        Assert.DoesNotContain(Items, parts[1]);
        Assert.Contains("GameScene/PathScene" + Items + "perks/perksView/perksPanel/perksTable/scout/Title: scout", parts[2]);
        Assert.Contains("GameScene/PathScene" + Items + "weapons/weaponsView/weaponsPanel/weaponsTable/bone spear/Num: 2", parts[2]);
        // The path tab lists perks and weapons but no stores table.
        Assert.DoesNotContain("storesTable", parts[2]);
        Assert.Contains("GameScene/ShipScene" + Items + "stores/", parts[3]);
        Assert.Contains("GameScene/ShipScene" + Items + "weapons/", parts[3]);
        // newObject is found before the ship tab is opened and missing after, so visiting the tab
        // clears the marker.
        Assert.Single(Regex.Matches(output, "no object shipTap/newObject"));
    }

    [Fact]
    public void J10_build_and_craft_with_costs_and_maximum()
    {
        // Builds a trap and a cart, tries a second cart once the first is built, then tries the
        // lodge.
        string output = Run(Save(Builder, "{'wood':200,'fur':20,'meat':10}"), "click Play", "wait 2", "click buildBtn", "wait 1",
            "click builderTable/trap/child/Btn", "click builderTable/cart/child/Btn", "wait 1", "click builderTable/cart/child/Btn",
            "click builderTable/lodge/child/Btn", "wait 5", "show");
        // After the first trap, the next trap's cost reads 20 wood.
        Assert.Equal("20", Last(output, Rows + "trap/child/DpTable/wood/Num"));
        Assert.Equal("Max", Last(output, Rows + "cart/name/num"));
        // One cart is the maximum: its row reads Max and its button is disabled.
        Assert.Contains("disabled builderTable/cart/child/Btn", output);
        Assert.Contains(": the rickety cart will carry more wood from the forest\n", output);
        // The lodge's 200 wood is short: nothing of its cost is taken.
        Assert.Contains(": not enough wood\n", output);
        // Only the trap and the cart were paid for, 200 - 160 = 40 wood; fur and meat are
        // untouched.
        Assert.Equal("160", Last(output, Room + Stores + "wood/Num"));
        Assert.Equal("20", Last(output, Room + Stores + "fur/Num"));
        Assert.Equal("10", Last(output, Room + Stores + "meat/Num"));
    }

    [Fact]
    public void Refusals_short_wood_and_a_cold_room_then_the_trap_maximum()
    {
        // 3 wood is too little to light the fire, and temperature 1 leaves the builder shivering
        // instead of building.
        string output = Run(Save(",'room':1,'level':4,'temperature':1,'fire':0,'outside':1,'builder':1", "{'wood':3}", "{'trap':9}"),
            "click Play", "wait 2", "click lightBtn", "click buildBtn", "wait 1", "click builderTable/trap/child/Btn", "wait 1", "show");
        Assert.Contains(": not enough wood to get the fire going\n", output);
        Assert.Contains(": builder just shivers\n", output);
        // The refused build leaves 9 traps.
        Assert.Equal("9", Last(output, Rows + "trap/name/num"));
        // In a warmer room with ample wood the tenth trap is built, the row reads Max and the
        // builder's closing line is posted.
        output = Run(Save(",'room':1,'level':4,'temperature':2,'fire':2,'outside':1,'builder':1", "{'wood':300}", "{'trap':9}"),
            "click Play", "wait 2", "click buildBtn", "wait 1", "click builderTable/trap/child/Btn", "wait 3", "show");
        Assert.Equal("Max", Last(output, Rows + "trap/name/num"));
        Assert.Contains(": more traps won't help now\n", output);
    }

    [Fact]
    public void Available_line_is_posted_once_as_the_builder_brings_wood()
    {
        // From 0 wood, the builder's income makes the trap build available within 60 s. The Traps
        // line must appear once, not once per wood tick.
        string output = Run(Save(Builder, "{'wood':0}"), "click Play", "wait 60", "show");
        Assert.Equal("build", Last(output, Room + "buildBtn/Label"));
        Assert.Equal(1, Count(output, Traps));
    }

    [Fact]
    public void J11_buy_the_compass_opens_the_path_tab()
    {
        // The first pathTap click comes before the compass is owned. 800 fur covers teeth and then
        // the compass, and a second compass click comes after the first is bought.
        string output = Run(Save(Builder, "{'fur':800,'scales':30,'teeth':10}", "{'trap':1,'trading post':1}"),
            "click Play", "wait 2", "click pathTap", "click buyBtn", "wait 1", "click builderTable/teeth/child/Btn", "wait 1",
            "click builderTable/compass/child/Btn", "wait 1", "show", "click builderTable/compass/child/Btn", "wait 5", "show", "click pathTap", "wait 1", "show");
        // The path tab cannot be opened before the compass is bought.
        Assert.Contains("inactive pathTap", output);
        // Buying the compass posts native achievement 3 along with its text.
        Assert.Contains("native achieve 3\n", output);
        Assert.Contains("GameManager/achievement: It is time to explore.", output);
        Assert.Contains("disabled builderTable/compass/child/Btn", output);
        Assert.Equal("Max", Last(output, Rows + "compass/name/num"));
        // Teeth and compass together spent 800 - 100 = 700 fur.
        Assert.Equal("100", Last(output, Room + Stores + "fur/Num"));
        Assert.Equal("1", Last(output, Rows + "teeth/name/num"));
        Assert.Contains("GameScene/PathScene/PathText: A Dusty Path", output);
    }

    [Fact]
    public void J12_score_home_and_shop()
    {
        // Switches tabs twice, stokes, goes home and reloads. It then stokes at once, stokes again
        // 6 s later and opens the shop.
        string output = Run(Save(Builder, "{'wood':40000}", "{'trap':1}"), "click Play", "wait 2",
            "click outsideTap", "wait 1", "click roomTap", "wait 1", "click outsideTap", "wait 1", "click roomTap", "wait 1",
            "click stokeBtn", "wait 1", "click homeBtn", "wait 1", "click Play", "wait 1", "click stokeBtn", "wait 1", "show",
            "wait 6", "click stokeBtn", "wait 1", "click shopBtn", "wait 1", "show");
        // leader1 is posted twice with 4000 from the 40000 wood, and achievement 6 only once.
        Assert.Equal(2, Regex.Matches(output, "native leader1 4000\n").Count);
        Assert.Single(Regex.Matches(output, "native achieve 6\n"));
        Assert.Contains("scene Title\nscene Game\n", output);
        // The stoke's cooldown goes on after the reload: the first tap is refused, the one after 8 s is not.
        string[] shows = output.Split("GameScene/Taps/roomTap/Label: room\n");
        // One roaring line before the reload. After it, the refused tap adds none and the later
        // tap adds the second.
        Assert.Equal(1, Count(shows[0], "the fire is roaring"));
        Assert.Equal(2, Count(shows[1], "the fire is roaring"));
        Assert.Contains("Camera/Shop_Popup/MaterialBtn/Label: materials", output);
    }
}
