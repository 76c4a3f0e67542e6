using UnityEngine;
using Xunit;

// Opens the stage's data as WorldScene does: the terrain and building files through World.getStageData.
public class StageProbe : World
{
    public int Loaded => Encounters.Count + Setpieces.Count;
}

// Every prefab and every stage's three files load through the stand-in and the game's own parsers.
public class ResourcesTests
{
    static readonly string[] Prefabs = { "eventBtn", "eventlog", "invenitem", "good", "supply", "coolBtn", "YesNoPopUp",
        "worldsupply", "worker", "addItemBtn", "questionPopUp", "newObject", "floatText", "eventBuyPopUp", "dropMenu",
        "bullet", "bosswarning", "Shop_Popup", "Log" };

    [Fact]
    public void Every_prefab_and_stage_file_loads_and_parses()
    {
        System.Environment.SetEnvironmentVariable("PREFS_FILE", HostRun.NewSave());
        Engine.Reset();
        foreach (string name in Prefabs)
        {
            GameObject prefab = Resources.Load("Prefabs/" + name) as GameObject;
            Assert.True(prefab != null, name);
            Assert.NotNull(Object.Instantiate(prefab));
        }
        for (int stage = 1; stage <= 10; stage++)
        {
            TileMap map = new TileMap(stage, true);
            Assert.Equal(map.mapSize.x * map.mapSize.y, map.layers[0].names.Length);
            Assert.Contains("A", map.layers[0].names);
            GameManager.Instance.currentstage = stage;
            StageProbe probe = new GameObject("World").AddComponent<StageProbe>();
            probe.getStageData();
            Assert.True(probe.Loaded > 0, "stage " + stage);
        }
    }
}
