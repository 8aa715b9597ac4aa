/*
 * Boots the game through the Boot helper and checks start-up against the save file under the data
 * folder that Fresh.Start returns. The logo scene must hand over to Start, progression written in
 * one boot must be read back by the next boot from the same folder, and an unreadable save must be
 * logged and replaced by default progression.
 */
using System.IO;
using Dorradex.Managers;
using UnityEngine;
using Xunit;

public class BootTests
{
    [Fact]
    public void GameBootsCreatesTheSaveAndTheLogoHandsOverToStart()
    {
        string data = Fresh.Start();
        AppController app = Boot.Build();

        Engine.Run(2.5f);
        // At 2.5 s the logo must still be showing; by 4 s in total it must have handed over.
        Assert.Equal(Scene.Logo, app.GetCurrentScene());
        Engine.Run(1.5f);

        Assert.Equal(Scene.Start, app.GetCurrentScene());
        Assert.True(File.Exists(Path.Combine(data, "Saves", "SaveData.dat")));
        Assert.Empty(Engine.Exceptions);
        Assert.DoesNotContain(Engine.Logs, l => l.Contains("Error loading"));
    }

    [Fact]
    public void ProgressionIsSavedAndReadBackOnTheNextBoot()
    {
        string data = Fresh.Start();
        ProgressionManager progression = Boot.Build().GetProgressionManager();
        progression.EarnDNA(40);
        progression.CompleteQuest(3);
        progression.UnlockInsight(3, 2);

        // Passing the earlier folder keeps the save just written, so the second Build has to load
        // it rather than start empty.
        Fresh.Start(data);
        progression = Boot.Build().GetProgressionManager();

        Assert.Equal(40, progression.GetTotalDNA());
        Assert.True(progression.CheckQuestCompleted(3));
        Assert.True(progression.CheckInsightDiscovered(3, 2));
        Assert.False(progression.CheckInsightDiscovered(3, 1));
    }

    [Fact]
    public void CorruptSaveLogsTheLoadErrorAndStartsFresh()
    {
        string data = Fresh.Start();
        Directory.CreateDirectory(Path.Combine(data, "Saves"));
        // This text is not a save, so loading fails and the asserts expect default progression
        // with the Eradicator unlocked.
        File.WriteAllText(Path.Combine(data, "Saves", "SaveData.dat"), "not a save");

        ProgressionManager progression = Boot.Build().GetProgressionManager();

        Assert.Contains(Engine.Logs, l => l.StartsWith("Error: ") && l.Contains("Error[G002]: Unable to load from the local machine."));
        Assert.Equal(0, progression.GetTotalDNA());
        Assert.True(progression.IsCharacterUnlocked(CharacterType.Eradicator));
    }
}
