/*
 * Plays the outside jobs through HostRun.Run, from a save where the fire is lit and the builder is
 * present. Values returns every value printed for a path, in order. So .Last() is the latest
 * state, and a whole array checks how a count moved from show to show. Waits are seconds of game
 * time. Several tests rely on timed arrivals and events landing inside them. Saved reads back what
 * the run left in the save file.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static HostRun;

// Outside jobs (J13-J16): gathering, traps, the village, workers and events, played through the host.
public class OutsideJobsTests
{
    /// <summary>
    /// Printed path prefixes of the stores table and the worker table in the outside scene.
    /// </summary>
    const string Stores = "GameScene/OutsideScene/Inventory/Items/ItemsTable/stores/storesView/storesPanel/storesTable/";
    const string Workers = "GameScene/OutsideScene/workerView/Child/Panel/workerTable/";

    // A started game with the fire lit; JSON written with ' for ".
    static string Save(string game, string stores, string buildings = "{}", string workers = "{}")
    {
        // game, stores, buildings and workers are each passed as a JSON string.
        return HostRun.NewSave(new Dictionary<string, object> {
            { "game", ("{'start':1,'room':1,'level':3,'fire':4,'temperature':4,'builder':1" + game + "}").Replace('\'', '"') },
            { "stores", stores.Replace('\'', '"') }, { "buildings", buildings.Replace('\'', '"') }, { "workers", workers.Replace('\'', '"') } });
    }

    [Fact]
    public void J13_gather_wood_with_cart_and_check_baited_traps()
    {
        // Gathers once and checks the traps once, then waits 5 s before the show.
        string output = Run(Save("", "{'wood':100,'bait':1}", "{'trap':3,'cart':1}"),
            "click Play", "wait 3", "click outsideTap", "wait 1", "click GatherBtn", "click TrapBtn", "wait 5", "show");
        // One gather with the cart takes wood from 100 to 116.
        Assert.Equal("116", Values(output, Stores + "wood/Num").Last());
        Assert.Contains("dry brush and dead branches litter the forest floor", output);
        // 3 traps and 1 bait roll 4 times; the one bait is used.
        Assert.Contains(": the traps contain scattered teeth, bits of meat and scraps of fur\n", output);
        // The only bait is spent, and the catch adds one tooth and one fur.
        Assert.Equal("0", Values(output, Stores + "bait/Num").Last());
        Assert.Equal("1", Values(output, Stores + "teeth/Num").Last());
        Assert.Equal("1", Values(output, Stores + "fur/Num").Last());

        // A phone whose locale groups thousands with a space counts the wood up from what it shows.
        output = InLocale("fr_FR.UTF-8", () => Run(Save("", "{'wood':1500}", "{'cart':1}"),
            "click Play", "wait 3", "click outsideTap", "wait 1", "click GatherBtn", "wait 5", "show"));
        // EndsWith is used because the thousands separator changes with the locale. The value is
        // 1500 + 16 = 1516.
        Assert.EndsWith("516", Values(output, Stores + "wood/Num").Last());
    }

    [Fact]
    public void J14_huts_raise_the_cap_and_visitors_arrive()
    {
        // Shows on arrival, after 200 s, and after the visitors are accepted.
        string output = Run(Save(",'population':0", "{'wood':100}", "{'hut':2}"),
            "click Play", "wait 3", "click outsideTap", "wait 2", "show", "wait 200", "show", "click eventPopUp/Child/buttons/accept", "wait 1", "show");
        string pop = "GameScene/OutsideScene/Inventory/Items/ItemsTable/village/villageView/Title/pop";
        // Two huts cap the village at 8. Five visitors take it from 0 to 5, and accepting the
        // event leaves that number unchanged.
        Assert.Equal(new[] { "pop 0/8", "pop 5/8", "pop 5/8" }, Values(output, pop));
        Assert.Contains("GameScene/OutsideScene/OutSideText: A Tiny Village", output);
        Assert.Contains("eventPopUp/Child/Title/Text: The Visitor", output);
        Assert.Contains("eventPopUp/Child/descriptions/eventlog(Clone): a small group arrives, all dust and bones.", output);
        // Once the event is accepted, the last show has no eventPopUp.
        Assert.DoesNotContain("eventPopUp/", output.Substring(output.LastIndexOf("RoomScene/RoomText")));

        // With a single hut, the outside title reads A Lonely Hut instead.
        Assert.Contains("OutSideText: A Lonely Hut", Run(Save("", "{'wood':1}", "{'hut':1}"), "click Play", "wait 1", "click outsideTap", "wait 1", "show"));
    }

    [Fact]
    public void J15_workers_assign_and_earn_by_headcount_all_or_nothing()
    {
        // Population 3 with one tanner leaves two gatherers when the view first opens.
        string output = Run(Save(",'population':3", "{'wood':100,'fur':4,'meat':4}", "{'hut':1,'lodge':1,'tannery':1}", "{'tanner':1}"),
            "click Play", "wait 3", "click outsideTap", "wait 1", "click workerBtn", "wait 1", "show",
            "click workerTable/trapper/child/updown/+", "click workerTable/hunter/child/updown/+", "click workerTable/tanner/child/updown/+",
            "click workerTable/hunter/child/updown/-", "click workerTable/hunter/child/updown/+", "wait 22", "show");
        // Gatherers are whoever is not assigned. That is 3 - 1 = 2 at first, and 0 after a trapper
        // and a hunter are added; the hunter's minus and plus cancel out.
        Assert.Equal(new[] { "2", "0" }, Values(output, Workers + "gatherer/name/num"));
        Assert.Contains(Workers + "gatherer/child/wood/Num: +2 per 10s", output);
        Assert.Contains(Workers + "hunter/child/fur/Num: +0.5 per 10s", output);
        Assert.Contains(Workers + "trapper/child/meat/Num: -1 per 10s", output);
        // No gatherer is left, so the tanner's + is refused.
        Assert.Contains("disabled workerTable/tanner/child/updown/+", output);
        // The refused plus leaves the tanner at 1.
        Assert.Equal("1", Values(output, Workers + "tanner/name/num").Last());
        // Two ticks: the hunter brings 1 fur and 1 meat, the trapper turns 2 meat into 2 bait;
        // the tanner needs 5 fur at once, so no leather yet.
        Assert.Equal("5", Values(output, Stores + "fur/Num").Last());
        Assert.Equal("3", Values(output, Stores + "meat/Num").Last());
        Assert.Equal("2", Values(output, Stores + "bait/Num").Last());
        // No leather row is printed, because leather stays at 0.
        Assert.Empty(Values(output, Stores + "leather/Num"));
    }

    [Fact]
    public void J15_a_loaded_village_and_new_arrivals_earn_without_the_workers_view()
    {
        // Two gatherers and two hunters, three ticks.
        string output = Run(Save(",'population':4", "{'wood':50,'meat':10}", "{'hut':1,'lodge':1}", "{'hunter':2,'trapper':0}"),
            "click Play", "wait 1", "click outsideTap", "wait 35", "show");
        // Four people with two hunters leave two gatherers at one wood each per tick, so 50 + 2 ×
        // 3 = 56. Two hunters at 0.5 fur each give 2 × 0.5 × 3 = 3 fur. Meat follows the same
        // rate: 10 + 3 = 13.
        Assert.Equal("56", Values(output, Stores + "wood/Num").Last());
        Assert.Equal("3", Values(output, Stores + "fur/Num").Last());
        Assert.Equal("13", Values(output, Stores + "meat/Num").Last());

        // Five arrive in an empty village after about 65 s and gather 5 wood a tick from then on.
        output = Run(Save(",'population':0", "{'wood':100}", "{'hut':2}"), "click Play", "wait 3", "click outsideTap", "wait 100", "show");
        Assert.Contains("village/villageView/Title/pop: pop 5/8", output);
        // Five gatherers over three ticks after the arrival: 100 + 5 × 3 = 115.
        Assert.Equal("115", Values(output, Stores + "wood/Num").Last());
    }

    [Fact]
    public void Worker_income_does_not_double_after_Game_loads_again()
    {
        // Population 8 with no one assigned gives 8 gatherers. The home button and Play load the
        // Game scene a second time before the three shows.
        string output = Run(Save(",'population':8", "{'wood':100}", "{'hut':2,'lodge':1}"),
            "click Play", "wait 3", "click outsideTap", "wait 2", "click workerBtn", "wait 1", "click homeBtn", "wait 2",
            "click Play", "wait 3", "click outsideTap", "wait 2", "click workerBtn", "wait 1", "show", "wait 10", "show", "wait 10", "show");
        var wood = Values(output, Stores + "wood/Num").Select(int.Parse).ToList();
        // Each 10 s gap adds 8 wood, one tick for 8 gatherers; a doubled income would add 16.
        Assert.Equal(new[] { 8, 8 }, new[] { wood[1] - wood[0], wood[2] - wood[1] });
    }

    [Fact]
    public void J16_room_event_asks_for_its_cost_and_end_closes()
    {
        // Waits in the room for the wanderer. give 500 is refused with only 100 wood, and give 100
        // opens the buy popup, which is then confirmed.
        string output = Run(Save("", "{'wood':100,'fur':50,'meat':10,'scales':1,'teeth':1}", "{'trap':1}"),
            "click Play", "wait 250", "click eventPopUp/Child/buttons/give 500", "click eventPopUp/Child/buttons/give 100", "wait 1", "show",
            "click eventBuyPopUp/Child/buyBtn", "wait 3", "show", "click eventPopUp/Child/buttons/say goodbye", "wait 1", "show");
        Assert.Contains("disabled eventPopUp/Child/buttons/give 500", output);
        Assert.Contains("QuestTable/Log_2: a mysterious wanderer arrives", output);
        Assert.Contains("eventPopUp/Child/Title/Text: The Mysterious Wanderer", output);
        Assert.Contains("eventPopUp/Child/eventBuyPopUp/Child/buyBtn/Label: give 100", output);
        Assert.Contains("eventPopUp/Child/eventBuyPopUp/Child/Items/wood/Num: 100  (100)", output);
        Assert.Contains("eventPopUp/Child/descriptions/eventlog(Clone): the wanderer leaves, cart loaded with wood", output);
        string room = "GameScene/RoomScene/Inventory/Items/ItemsTable/stores/storesView/storesPanel/storesTable/wood/Num";
        // Room wood before the buy, after giving 100, and after saying goodbye.
        Assert.Equal(new[] { "100", "0", "0" }, Values(output, room));
        Assert.DoesNotContain("eventPopUp/", output.Substring(output.LastIndexOf("RoomScene/RoomText")));
    }

    [Fact]
    public void J16_a_fire_takes_a_hut_and_exactly_four_villagers()
    {
        // One arrival fills the two huts at about 65 s; the fire comes at about 215 s.
        string output = Run(Save(",'population':7", "{'wood':300}", "{'hut':2}"), "click Play", "wait 3", "click outsideTap",
            "wait 100", "click eventPopUp/Child/buttons/accept", "wait 150", "show");
        // Seven people plus the one accepted make 8, which fills both huts. The fire takes one hut
        // and four people, leaving 4/4.
        Assert.Contains("eventPopUp/Child/descriptions/eventlog(Clone): all residents in the hut perished in the fire.", output);
        Assert.Equal("pop 4/4", Values(output, "GameScene/OutsideScene/Inventory/Items/ItemsTable/village/villageView/Title/pop").Last());
        Assert.Equal("1", Values(output, "GameScene/OutsideScene/Inventory/Items/ItemsTable/village/villageView/villagePanel/villageTable/hut/Num").Last());
    }

    [Fact]
    public void J16_beast_attack_kills_workers_first_over_the_living_and_gives_its_reward()
    {
        // Tanners with no fur earn nothing, so the fur shown is the reward's alone.
        string output = Run(Save(",'population':6", "{'wood':100}", "{}", "{'tanner':2,'trapper':3}"),
            "click Play", "wait 3", "click outsideTap", "wait 250", "show", "click eventPopUp/Child/buttons/go home", "wait 1", "show");
        Assert.Contains("eventPopUp/Child/Title/Text: A Beast Attack", output);
        // The dead come from the assigned workers: tanners go from 2 to 0 and trappers from 3 to
        // 1.
        Assert.Equal("0", Values(output, Workers + "tanner/name/num").Last());
        Assert.Equal("1", Values(output, Workers + "trapper/name/num").Last());
        // The 100 fur and 10 teeth come only from the reward.
        Assert.Equal("100", Values(output, Stores + "fur/Num").Last());
        Assert.Equal("10", Values(output, Stores + "teeth/Num").Last());
        Assert.DoesNotContain("eventPopUp/", output.Substring(output.LastIndexOf("RoomScene/RoomText")));
    }

    [Fact]
    public void J16_thieves_hang_returns_the_goods_and_spare_gives_stealthy()
    {
        // world 1 and wood above 5000 bring the thief within 250 s.
        string save = Save(",'world':1", "{'wood':6000,'fur':100,'meat':100,'compass':1}");
        string output = Run(save, "click Play", "wait 3", "click outsideTap", "wait 250", "show", "click eventPopUp/Child/buttons/hang him", "wait 5", "show",
            "click eventPopUp/Child/buttons/leave", "wait 30", "show");
        Assert.Contains("QuestTable/Log_3: a thief is caught", output);
        // Wood reads 5,750 while the goods are missing and 6,000 after hang him; fur goes from 0
        // back to 100. The numbers are printed with comma grouping in the default locale.
        Assert.Equal(new[] { "5,750", "6,000", "6,000" }, Values(output, Stores + "wood/Num"));
        Assert.Equal(new[] { "0", "100", "100" }, Values(output, Stores + "fur/Num"));
        Assert.Contains("the point is made. in the next few days, the missing supplies are returned.", output);
        // Dealt with, the thieves stay gone after a restart too, though wood is still above 5000.
        output = Run(save, "click Play", "wait 3", "click outsideTap", "wait 30", "show");
        Assert.Equal("6,000", Values(output, Stores + "wood/Num").Last());
        // Once the goods are returned, nothing is left recorded as stolen.
        Assert.Empty(Saved(save, "stolen"));

        // A fresh save for the spare branch. After sparing and leaving, the path tab lists
        // stealthy among the perks.
        output = Run(Save(",'world':1", "{'wood':6000,'fur':100,'meat':100,'compass':1}"), "click Play", "wait 3", "click outsideTap", "wait 250",
            "click eventPopUp/Child/buttons/spare him", "wait 1", "click eventPopUp/Child/buttons/leave", "click pathTap", "wait 3", "show");
        Assert.Contains("perksTable/stealthy/Title: stealthy", output);
    }
}
