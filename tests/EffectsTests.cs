/*
 * Exercises the audio, pooling, particle, feedback, analytics and developer tools of a booted
 * game. Each test builds components by hand, fills their serialized fields with Engine.Wire, and
 * drives time with Engine.Run, Engine.Frame and the Publish and Tap helpers. Objects stay inactive
 * while they are wired, so Awake and OnEnable only see a complete component. Sounds are read back
 * from MMSoundManager's playing list, and every test ends by asserting that the engine recorded no
 * exceptions. Run builds the shared Run scene that the particle, analytics and dev-key tests use.
 */
using System.Collections.Generic;
using System.Linq;
using Dorradex.Managers;
using Localization;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.Universal;
using Xunit;
using static Scenes;

public class EffectsTests
{
    [Fact]
    public void EachScenePlaysItsMusicCombatRoomsCrossFadeAndPauseMufflesIt()
    {
        Fresh.Start();
        AppController app = Boot.Build();
        AudioMixer mixer = new AudioMixer();
        // The soundtrack manager gets a fresh mixer, and its LowPassMusic value is read back after
        // pause and after unpause.
        Engine.Wire(app.GetSoundtrackManager(), "audioMixer", mixer);
        Engine.Run(5f);
        Assert.Equal(new[] { "Menu" }, Playing());

        app.Load(Scene.Hub);
        Engine.Run(3f);
        Assert.Equal(new[] { "Hub" }, Playing());
        app.Load(Scene.Run);
        Engine.Run(2f);
        // World1 loads with its ambience and combat songs together, and the asserted volumes show
        // the combat song starting silent.
        app.Load(Scene.World1, true);
        Engine.Run(3f);
        Assert.Equal(new[] { "W1_Ambience", "W1_Combat" }, Playing());
        Assert.Equal(new[] { 1f, 0f }, Volumes());

        RoomController room = new GameObject("Room").AddComponent<CombatRoomController>();
        // A combat room starting swaps the two volumes within 2.5 s, and its waves finishing swaps
        // them back; that swap is the cross-fade.
        Publish(new OnRoomStarted(room, false), 2.5f);
        Assert.Equal(new[] { 0f, 1f }, Volumes());
        Publish(new OnWavesFinished(room), 2.5f);
        Assert.Equal(new[] { 1f, 0f }, Volumes());

        Publish(new OnGamePaused());
        mixer.GetFloat("LowPassMusic", out float paused);
        Publish(new OnGameUnpaused());
        mixer.GetFloat("LowPassMusic", out float unpaused);
        Assert.Equal((239f, 22000f), (paused, unpaused));
        // Every soundtrack sound, ambience and combat alike, must sit on the Music track.
        Assert.All(MMSoundManager.Instance.Sounds, s => Assert.Equal(MMSoundManager.MMSoundManagerTracks.Music, s.Track));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AudioEntityPlaysItsNamedGroupsOnItsTrackAndStopsThemByName()
    {
        Fresh.Start();
        Boot.Build();
        AudioPackage package = ScriptableObject.CreateInstance<AudioPackage>();
        package.sounds = new List<SoundGroup> { Group("hum", true), Group("shoot", false), Group("shoot", false) };
        GameObject turret = new GameObject("Turret");
        // The turret is inactive while AudioEntity is added and wired, so the component only wakes
        // once its audioPackage is set.
        turret.SetActive(false);
        turret.transform.position = new Vector3(3f, 0f, 4f);
        AudioEntity audio = turret.AddComponent<AudioEntity>();
        Engine.Wire(audio, "audioPackage", package);
        turret.SetActive(true);

        audio.Play("hum");
        audio.Play("shoot", Vector3.one);
        // A name that matches no group plays nothing and must not throw.
        audio.Play("none");
        // Both groups named shoot play from one call, so duplicate names add sounds rather than
        // replace each other.
        Assert.Equal(new[] { "hum", "shoot", "shoot" }, Playing());
        // A Play with no position sounds from the entity's own transform at (3, 0, 4); the
        // positioned call sounds at the point it was given.
        Assert.Equal(new Vector3(3f, 0f, 4f), MMSoundManager.Instance.Sounds[0].Source.transform.position);
        Assert.Equal(Vector3.one, MMSoundManager.Instance.Sounds[2].Source.transform.position);
        // Stopping by name removes only the looping hum; StopAll then clears the rest.
        audio.Stop("hum");
        Assert.Equal(new[] { "shoot", "shoot" }, Playing());
        audio.StopAll();
        Assert.Empty(Playing());
        // History keeps every sound that was played, and all of them went to the Sfx track.
        Assert.All(MMSoundManager.Instance.History, s => Assert.Equal(MMSoundManager.MMSoundManagerTracks.Sfx, s.Track));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PoolHandsOutFreeSourcesGrowsAnExpandableGroupAndRefusesAFullFixedOne()
    {
        Fresh.Start();
        Boot.Build();
        PoolManager pool = new GameObject("Pool").AddComponent<PoolManager>();
        // Orbs is a pooled group of two that may grow; laser is a group of one that may not. Each
        // call returns the group id used later to take from it.
        int orbs = pool.AddDamageSource(new GameObject("Orb", typeof(DamageSource)), 2, true);
        int laser = pool.AddDamageSource(new GameObject("Laser", typeof(DamageSource)), 1, false);

        // Three takes from a group of two: the third take forces the expandable group to grow to
        // three distinct sources.
        DamageSource[] taken = Enumerable.Range(0, 3).Select(i => Take(pool, orbs)).ToArray();
        Assert.Equal(3, taken.Distinct().Count());
        Assert.Equal(3, pool.GetAllDamageSources(orbs).Count);
        Assert.All(taken, d => Assert.Equal(orbs, d.GetId()));
        Assert.NotNull(Take(pool, laser));
        // The fixed laser group is used up after one take, so a second take gives null, as does an
        // id that no group has.
        Assert.Null(pool.GetDamageSource(laser));
        Assert.Null(pool.GetDamageSource(99));
        // Disabling the orb group hands its sources back, so the next take returns the first one
        // again.
        pool.DisableDamageSource(orbs);
        Assert.Same(taken[0], pool.GetDamageSource(orbs));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ParticleManagerPlaysPooledParticlesForTheEventsItHears()
    {
        Fresh.Start();
        RunManager run = Run(false);
        ParticleManager particles = run.GetComponentInChildren<ParticleManager>();
        // rewardSpawnPS is private, so it is read by reflection through Field.
        ParticleSystem reward = (ParticleSystem)Field(particles, "rewardSpawnPS");

        for (int i = 0; i < 3; i++)
        {
            // There are three rewards at x = 0, 1 and 2. Each one spawns its own pooled DNA
            // particle under the player root, and the single reward system ends at the last
            // position, (2, 1, 0).
            Publish(new OnRewardSpawned(new Vector3(i, 1f, 0f)));
        }
        ParticleSystem[] dna = run.GetPlayerRoot().GetComponentsInChildren<ParticlesDNA>().Select(p => p.GetComponent<ParticleSystem>()).ToArray();
        Assert.Equal(3, dna.Length);
        Assert.All(dna, p => Assert.True(p.isPlaying));
        Assert.Equal(new Vector3(2f, 1f, 0f), reward.transform.position);
        Assert.True(reward.isPlaying);

        ParticleSystem revive = (ParticleSystem)Field(particles, "revivePS");
        Publish(new OnPlayerHeal(50f));
        // A plain heal leaves the revive effect idle; only the heal published with true plays it.
        Assert.False(revive.isPlaying);
        Publish(new OnPlayerHeal(50f, true));
        Assert.True(revive.isPlaying);
        // After 12 s every DNA particle has stopped.
        Engine.Run(12f);
        Assert.All(dna, p => Assert.False(p.isPlaying));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void EffectManagerPlaysNamedFeedbacksShakesTheCameraAndFreezesTimeOnPause()
    {
        Fresh.Start();
        Boot.Build();
        GameObject go = new GameObject("Effects");
        go.SetActive(false);
        EffectManager effects = go.AddComponent<EffectManager>();
        ForwardRendererData renderer = ScriptableObject.CreateInstance<ForwardRendererData>();
        // The effect manager is given thirteen blank renderer features, and the feature at index
        // 12 must be inactive once it has started.
        renderer.rendererFeatures = Enumerable.Range(0, 13).Select(i => ScriptableObject.CreateInstance<ScriptableRendererFeature>()).ToList();
        Engine.Wire(effects, "rendererData", renderer);
        Engine.Wire(effects, "customPostProcessing", new Material());
        MMFeedbackCameraShake shake = go.AddComponent<MMFeedbackCameraShake>();
        Engine.Wire(effects, "feedbackCameraShake", shake);
        Dictionary<string, MMFeedbacks> feedbacks = new[] { "PlayerHit", "CameraShake", "LowHp" }.ToDictionary(n => n, n => new GameObject(n).AddComponent<MMFeedbacks>());
        Engine.Wire(effects, "feedbacksList", feedbacks.Select(f => new FeedbackObject { name = f.Key, feedback = f.Value }).ToList());
        go.SetActive(true);
        // One frame lets Start run on the newly active component before the test uses it.
        Engine.Frame();

        Assert.False(renderer.rendererFeatures[12].isActive);
        effects.PlayFeedbackByName("PlayerHit");
        effects.PlayFeedbackByName("Unknown");
        effects.ShakeCamera(0.4f, 0.8f);
        // The unknown name plays nothing. ShakeCamera plays the CameraShake feedback once and
        // passes its duration and amplitude on to the shake component.
        Assert.Equal((1, 1, 0), (feedbacks["PlayerHit"].PlayCount, feedbacks["CameraShake"].PlayCount, feedbacks["LowHp"].PlayCount));
        Assert.Equal((0.4f, 0.8f), (shake.CameraShakeProperties.Duration, shake.CameraShakeProperties.Amplitude));

        Publish(new OnGamePaused());
        // Pausing stops time entirely, and unpausing restores a scale of 1.
        Assert.Equal(0f, Time.timeScale);
        Publish(new OnGameUnpaused());
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnalyticsSendsARunsStartRoomsSkillsUnlocksAndEnd()
    {
        Fresh.Start();
        RunManager run = Run(true);
        RoomController room = new GameObject("Room").AddComponent<RoomController>();
        // The room id 7 is the one that shows up in the OnRoomFinished analytics line.
        Engine.Wire(room, "id", 7);
        // The expected Time=3 in the room and run lines matches the three seconds this Publish
        // runs after the room starts.
        Publish(new OnRoomStarted(room, true), 3f);
        // Two pieces are placed, but only the Neutral one is logged, and the later lines report
        // Skills=1.
        Publish(new OnDnaPiecePlaced(Piece(12, SkillType.Neutral, MutationFamily.Damage)));
        Publish(new OnDnaPiecePlaced(Piece(3, SkillType.Alteration, MutationFamily.Deflect)));
        Publish(new OnRoomFinished(room));
        AppController.Instance.GetProgressionManager().GetUnlocks().AddUpgradeToUnlocked(2, true);
        AppController.Instance.GetProgressionManager().CompleteQuest(4);
        // The run finishes as successful and logs both OnRunCompleted and OnSuccessfulRunTime; the
        // following frame lets the end be sent.
        run.FinishRun();
        Engine.Frame();

        // Substring(17) strips the 17-character prefix "Log: [Analytics] " (5 + 11 + 1), leaving
        // just the event lines in order.
        Assert.Equal(new[]
        {
            "OnDnaPiecePlaced {ID=12, Family=Damage}",
            "OnRoomFinished {World=BLOOD, Room ID=7, Character=Eradicator, Skills=1, Time=3}",
            "OnDnaUnlockPurchased {DnaUnlock=2}",
            "OnQuestCompleted {Quest=4}",
            "OnRunCompleted {Character=Eradicator, Succesful Run=True, Worlds Completed=0, Run Time=3, Skills=1, Cells Amount=0, Generic DNA=0, Virus Samples=0}",
            "OnSuccessfulRunTime {Time=3}",
        }, Engine.Logs.Where(l => l.StartsWith("Log: [Analytics] ")).Select(l => l.Substring(17)));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void DevKeysGiveCurrenciesGodModeLanguagesAndPictureMode()
    {
        Fresh.Start();
        RunManager run = Run(false);
        DevKeys keys = AppController.Instance.GetDevKeys();
        ProgressionManager progression = AppController.Instance.GetProgressionManager();
        CanvasGroup picture = new GameObject("Picture").AddComponent<CanvasGroup>();
        PostProcessingPictureEdit editor = picture.gameObject.AddComponent<PostProcessingPictureEdit>();
        Engine.Wire(editor, "editorCanvas", new GameObject("Editor").AddComponent<CanvasGroup>());
        Engine.Wire(keys, "pictureModeCanvas", picture);
        Engine.Wire(keys, "postProcessingPictureEdit", editor);
        // Before SetDevKeys(true) the key does nothing, so DNA stays at 0.
        Tap(KeyCode.Alpha7);
        Assert.Equal(0, progression.GetTotalDNA());
        keys.SetDevKeys(true);

        Tap(KeyCode.Alpha7);
        Tap(KeyCode.Alpha8);
        // After Alpha7 and Alpha8 the totals must be 5000 DNA, 3000 virus samples and 1000 cells.
        Assert.Equal((5000, 3000, 1000f), (progression.GetTotalDNA(), progression.GetVirusSamples(), progression.GetCells()));
        Tap(KeyCode.G);
        Assert.True(run.GetActivePlayer().GetGodMode());
        Tap(KeyCode.L);
        // Two presses of L step the language twice and end on Russian.
        Tap(KeyCode.L);
        Assert.Equal(SystemLanguage.Russian, Locale.PlayerLanguage);

        Tap(KeyCode.R);
        // R enters picture mode: time stops, the picture canvas shows, the run's UI canvas hides
        // and the Menu input map is enabled. Escape undoes the time, picture and UI changes.
        Assert.Equal((0f, 1f, 0f), (Time.timeScale, picture.alpha, run.GetUIManager().GetUICanvas().GetComponent<CanvasGroup>().alpha));
        Assert.True(AppController.Instance.GetInputManager().IsInputMapEnabled("Menu"));
        Tap(KeyCode.Escape);
        Assert.Equal((1f, 0f, 1f), (Time.timeScale, picture.alpha, run.GetUIManager().GetUICanvas().GetComponent<CanvasGroup>().alpha));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FreeCamMovesWithItsKeysDisplaysCountAndTheKeypadScalesTime()
    {
        Fresh.Start();
        Boot.Build().GetDevKeys().SetDevKeys(true);
        FreeCam cam = new GameObject("FreeCam").AddComponent<FreeCam>();
        new GameObject("Fps").AddComponent<FPSDisplay>();
        new GameObject("Dps").AddComponent<DPSDisplay>();
        // W held with LeftShift for 0.5 s, then D held for 1 s, must leave the free camera within
        // 0.01 of (10, 0, 50).
        Engine.Input.Key(KeyCode.W, true);
        Engine.Input.Key(KeyCode.LeftShift, true);
        Engine.Run(0.5f);
        Engine.Input.Key(KeyCode.LeftShift, false);
        Engine.Input.Key(KeyCode.W, false);
        Engine.Input.Key(KeyCode.D, true);
        Engine.Run(1f);
        Engine.Input.Key(KeyCode.D, false);
        Assert.True(Vector3.Distance(new Vector3(10f, 0f, 50f), cam.transform.position) < 0.01f);

        Publish(new OnWavesStarted());
        GameObject shot = new GameObject("Shot");
        shot.SetActive(false);
        DamageSource damage = shot.AddComponent<DamageSource>();
        Engine.Wire(damage, "initialSource", Source.Player);
        Engine.Wire(damage, "damage", 30f);
        shot.SetActive(true);
        Engine.Run(1f);
        Publish(new OnEnemyHit(null, damage), 1f);
        // 16.7 ms is 1000 / 60. The DPS value of 15 equals the 30 damage spread over the two
        // seconds run since OnWavesStarted.
        Assert.Contains("16.7 ms (60 fps)", Engine.Labels);
        Assert.Contains("Char DPS:15 Total DPS:15", Engine.Labels);

        Tap(KeyCode.KeypadPlus);
        Tap(KeyCode.KeypadPlus);
        // Each keypad press moves the scale by 0.2: two pluses take it from 1 to 1.4 and one minus
        // brings it to 1.2. Six more minuses would reach 0, yet the scale stays at 0.2, its floor.
        Assert.Equal(1.4f, Time.timeScale, 3);
        Tap(KeyCode.KeypadMinus);
        Assert.Equal(1.2f, Time.timeScale, 3);
        for (int i = 0; i < 6; i++) Tap(KeyCode.KeypadMinus);
        Assert.Equal(0.2f, Time.timeScale, 3);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AReleaseBuildTurnsTheDevToolsOffAndADevBuildSendsNoAnalytics()
    {
        Fresh.Start();
        RunManager run = Run(false);
        Publish(new OnRoomFinished(new GameObject("Room").AddComponent<RoomController>()));
        run.FinishRun();
        Engine.Frame();
        // With releaseBuild false, the analytics component logs nothing for the room or the run.
        Assert.DoesNotContain(Engine.Logs, l => l.Contains("[Analytics]"));

        Fresh.Start();
        AppController app = Boot.Build();
        Engine.Wire(app, "releaseBuild", true);
        // Even with activate forced on, a release build switches the dev keys off, deactivates the
        // DPS display and ignores keypad time scaling.
        Engine.Wire(app.GetDevKeys(), "activate", true);
        GameObject dps = new GameObject("Dps", typeof(DPSDisplay));
        Engine.Frame();
        Tap(KeyCode.KeypadPlus);
        Assert.False(app.GetDevKeys().DevKeysEnabled());
        Assert.False(dps.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>The Run scene's manager with its UI, particles, pool and analytics; the hero is a bare Eradicator.</summary>
    private static RunManager Run(bool release)
    {
        // Boots first and marks the tutorial done, then wires everything under an inactive root,
        // so no component wakes before its fields are set.
        AppController app = Boot.Build();
        Engine.Wire(app, "releaseBuild", release);
        app.GetProgressionManager().CompleteTutorial();

        GameObject root = new GameObject("Run");
        root.SetActive(false);
        RunManager run = root.AddComponent<RunManager>();
        Engine.Wire(run, "pet", new GameObject("Pet", typeof(Animator)));
        Engine.Wire(run, "playerRoot", Child(root, "Players").transform);
        FreeCam freeCam = Child(root, "FreeCam").AddComponent<FreeCam>();
        freeCam.enabled = false;
        // Wire returns the object whose field it set, so calls can nest: the LevelCamera is given
        // its FreeCam and then handed to the run.
        Engine.Wire(run, "levelCamera", Engine.Wire(Child(root, "Camera").AddComponent<LevelCamera>(), "freeCam", freeCam));
        UIManager ui = Child(root, "UI").AddComponent<UIManager>();
        Engine.Wire(ui, "canvas", ui.gameObject.AddComponent<Canvas>());
        foreach (string group in new[] { "canvasGroup", "pauseCanvasGroup", "treeMapCanvasGroup", "deathCanvasGroup", "popUpsCanvasGroup", "dialogCanvasGroup" })
        {
            // All six group fields share one CanvasGroup: the first pass adds it and later passes
            // reuse it. The dev-key test reads this same group through GetUICanvas.
            Engine.Wire(ui, group, ui.gameObject.GetComponent<CanvasGroup>() ?? ui.gameObject.AddComponent<CanvasGroup>());
        }
        GameObject hud = Child(root, "Hud");
        hud.SetActive(false);
        Engine.Wire(ui, "hudCanvasGroup", hud.AddComponent<CanvasGroup>());
        Engine.Wire(Engine.Wire(hud.AddComponent<HudUIController>(), "cellsText", hud.AddComponent<UnityEngine.UI.Text>()), "poisonBar", Child(hud, "PoisonBar").AddComponent<MMProgressBar>());

        Child(root, "Pool").AddComponent<PoolManager>();
        Child(root, "Analytics").AddComponent<GameAnalytics>();
        ParticleManager particles = Child(root, "Particles").AddComponent<ParticleManager>();
        // The pooled effects come from Engine.Prefab, while rewardSpawnPS and revivePS are scene
        // children that the particle test reads back.
        Engine.Wire(particles, "comboText", Engine.Prefab("Combo", typeof(DamageNumber)).GetComponent<DamageNumber>());
        foreach (string prefab in new[] { "enemyDeathBloodPS", "enemyDeathPoisonPS", "enemyDeathLaserPS", "bulletDestroyPS", "stoneDestroyPS" })
        {
            Engine.Wire(particles, prefab, Engine.Prefab(prefab, typeof(ParticleSystem)));
        }
        Engine.Wire(particles, "dnaSamplesPS", Engine.Prefab("Dna", typeof(ParticleSystem), typeof(ParticlesDNA)));
        Engine.Wire(particles, "rewardSpawnPS", Child(root, "Reward").AddComponent<ParticleSystem>());
        Engine.Wire(particles, "revivePS", Child(root, "Revive").AddComponent<ParticleSystem>());
        root.SetActive(true);
        // Activating the root and running one frame makes every manager go through Awake and Start
        // before the run is returned.
        Engine.Frame();
        return run;
    }

    /// <summary>A placed DNA piece of a skill, as the DNA table would publish it.</summary>
    private static DnaPiece Piece(int id, SkillType type, MutationFamily family)
    {
        GameObject go = new GameObject("Piece");
        // The piece stays inactive, so neither Skill nor DnaPiece wakes. It is published carrying
        // only the wired id, type and family.
        go.SetActive(false);
        Skill skill = go.AddComponent<Skill>();
        Engine.Wire(skill, "id", id);
        Engine.Wire(skill, "skillType", type);
        Engine.Wire(skill, "mutationFamily", family);
        return Engine.Wire(go.AddComponent<DnaPiece>(), "skill", skill);
    }

    private static SoundGroup Group(string name, bool loop)
    {
        // Setting m_Length gives each clip a five-second length. The loop flag lets hum keep
        // playing until it is stopped by name.
        Sound sound = new Sound { clip = Engine.Wire(new AudioClip { name = name }, "m_Length", 5f) };
        sound.options.Loop = loop;
        return new SoundGroup { name = name, sounds = new List<Sound> { sound } };
    }

    private static DamageSource Take(PoolManager pool, int id)
    {
        DamageSource source = pool.GetDamageSource(id);
        // Each taken source is activated, and that is how the pool tests mark it as in use. A null
        // from an exhausted group passes straight through.
        source?.gameObject.SetActive(true);
        return source;
    }

    private static void Publish<T>(T e, float seconds = 0f) where T : Dorradex.Managers.Event
    {
        AppController.Instance.GetEventManager().Publish(e);
        // A frame lets subscribers act on the event before the optional seconds run.
        Engine.Frame();
        Engine.Run(seconds);
    }

    private static void Tap(KeyCode key)
    {
        // Press and release land in separate frames, so both the key-down and the key-up are seen.
        Engine.Input.Key(key, true);
        Engine.Frame();
        Engine.Input.Key(key, false);
        Engine.Frame();
    }

    /// <summary>
    /// Only finds non-public instance fields visible on the runtime type. A private field declared
    /// in a base class is not found, and GetValue on the null result then throws.
    /// </summary>
    private static object Field(object target, string name) =>
        target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

    private static string[] Playing() => MMSoundManager.Instance.Sounds.Select(s => s.Clip.name).ToArray();

    private static float[] Volumes() => MMSoundManager.Instance.Sounds.Select(s => s.Source.volume).ToArray();
}
