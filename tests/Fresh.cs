using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The engine's state is static: each test starts from a fresh engine and its own data folder.
/// </summary>
public static class Fresh
{
    public static string Start(string dataDir = null)
    {
        dataDir ??= Directory.CreateTempSubdirectory("game-test").FullName;
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
        Engine.ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
        Engine.Reset();
        Localization.Locale.currentLanguageHasBeenSet = false;
        Localization.Locale.PlayerLanguage = Application.systemLanguage;
        return dataDir;
    }
}
