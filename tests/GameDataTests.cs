/*
 * Checks JSONParser, which fills its libraries as soon as it is added to a GameObject. With every
 * resource file present, all four libraries load and no error is logged. When a Resources copy
 * lacks the waves file, only the Waves Library stays empty and its error line is logged.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class GameDataTests
{
    [Fact]
    public void ParserLoadsTheFourLibrariesFromResources()
    {
        Fresh.Start();
        JSONParser parser = new GameObject("Stats").AddComponent<JSONParser>();

        Assert.Contains(parser.dataLibrary.players, p => p.id == 21 && p.health > 0);
        Assert.NotEmpty(parser.dataLibrary.enemies);
        Assert.NotNull(parser.wavesLibrary.bloodBase);
        Assert.NotNull(parser.generalLibrary.run);
        Assert.NotNull(parser.unlocksLibrary);
        Assert.DoesNotContain(Engine.Logs, l => l.Contains("Error loading"));
    }

    [Fact]
    public void MissingFileLogsItsErrorLine()
    {
        string data = Fresh.Start();
        string resources = Path.Combine(data, "Resources");
        Directory.CreateDirectory(resources);
        // Every file except the waves one is copied from the real resources root, so only the
        // Waves Library load can fail.
        foreach (string name in new[] { "statsData", "generalConfig", "unlocks" })
            File.Copy(Path.Combine(Engine.ResourcesRoot, name + ".json"), Path.Combine(resources, name + ".json"));
        Engine.ResourcesRoot = resources;

        JSONParser parser = new GameObject("Stats").AddComponent<JSONParser>();

        Assert.Contains("Log: Error loading Waves Library from Resources", Engine.Logs);
        Assert.Empty(parser.wavesLibrary.bloodBase);
        Assert.NotEmpty(parser.dataLibrary.players);
    }
}
