/*
 * These tests drive whole runs of the game through the simulated Engine. Each test resets with
 * Fresh.Start and boots the app through StartRun, which registers the Run, World1 and Tutorial
 * scene builders from Scenes and advances five seconds. The tests then feed input, advance time
 * and check scenes, managers, UI text and the events published on the app's bus. LeaveByPet,
 * Point, Click and ClearWaves stand for walking to the exit pet, pointing at or clicking map
 * nodes, and killing every wave. Every test ends by asserting that Engine recorded no exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dorradex.Managers;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;
using static Scenes;
using Object = UnityEngine.Object;

public class RunTests
{
    /// <summary>
    /// Both cases run: with the tutorial not done there is no world and no active room, and with it
    /// done the run spawns in the blood world.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RunCreatesTheHeroLoadsTheTutorialUntilDoneThenTheSpawnWorldAndCountsTime(bool tutorialDone)
    {
        Fresh.Start();
        List<OnRunStarted> started = new List<OnRunStarted>();
        // The listener goes in through StartRun's callback, so it is subscribed before the Run
        // scene loads and can catch the start event.
        AppController app = StartRun(tutorialDone, bus => bus.Subscribe<OnRunStarted>(e => started.Add(e)));

        Assert.Equal(Scene.Run, app.GetCurrentScene());
        Assert.Equal(!tutorialDone, app.IsTutorial());
        Assert.Equal(tutorialDone ? World.BLOOD : World.NO_WORLD, RunManager.Instance.GetCurrentWorld());
        Assert.Equal(tutorialDone, WorldManager.Instance.GetActiveRoom() != null);
        Assert.Single(started);
        PlayerBehaviour hero = RunManager.Instance.GetActivePlayer();
        Assert.Same(RunManager.Instance.GetPlayerRoot(), hero.transform.parent);
        Assert.True(hero.gameObject.activeSelf);
        // StartRun advanced five seconds, but the check only requires three of them to be counted.
        Assert.True(RunManager.Instance.GetRunTimerInSeconds() >= 3);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void MapTypesTheRoomsShowsRewardsAndTeleportsOnlyToAConnectedNode()
    {
        Fresh.Start();
        List<OnTreeMapNodeSelected> selected = new List<OnTreeMapNodeSelected>();
        StartRun(true, bus => bus.Subscribe<OnTreeMapNodeSelected>(e => selected.Add(e)));
        // Sorting by nodeId lines the array up with the ids given in StartRun: 0 start, 1 and 2
        // the side rooms, 3 the boss.
        TreeMapNode[] nodes = Object.FindObjectsOfType<TreeMapNode>().OrderBy(n => n.nodeId).ToArray();
        Assert.Equal(RoomType.QUEST, WorldManager.Instance.GetActiveRoom().GetRoomType());
        // The start node has no type even though the room the run spawned in is a quest room.
        Assert.Equal(new[] { RoomType.NO_TYPE, RoomType.COMBAT, RoomType.COMBAT, RoomType.BOSS }, nodes.Select(n => n.GetRoomType()));

        LeaveByPet();
        Assert.True(AppController.Instance.GetInputManager().IsInputMapEnabled("TreeMap"));
        Assert.All(nodes.Skip(1).Take(2), n => Assert.NotEqual(RewardItemType.NoItem, n.GetRewardType()));
        // The boss node is not connected to the start node, so clicking it must not select
        // anything.
        Click(nodes[3]);
        Assert.Empty(selected);
        // Hovering a reachable node fills the reward title with that node's reward.
        Point(nodes[1]);
        Assert.Equal("DNA", Named<LocalizeTM>("rewardTitle").GetText());
        Click(nodes[1]);
        // Two seconds let the teleport and the room load finish before the checks.
        Engine.Run(2f);

        Assert.Same(nodes[1], Assert.Single(selected).NodeSelected);
        RoomController room = WorldManager.Instance.GetActiveRoom();
        Assert.IsType<CombatRoomController>(room);
        Assert.Equal(nodes[1].GetRewardType(), room.GetReward());
        // Only depth is compared, so sideways offsets of the spawn do not matter.
        Assert.Equal(room.GetPlayerSpawningPoint().position.z, RunManager.Instance.GetActivePlayer().GetPosition().z);

        // A combat node left only the virus sample, which combat weights never roll, gets no reward instead of rolling forever.
        System.Threading.Tasks.Task<RewardItemType> roll = System.Threading.Tasks.Task.Run(() => nodes[2].SetNodeReward(new List<RewardItemType> { RewardItemType.Virus }));
        // The five-second limit turns an endless roll into a failed assertion instead of a hung
        // test.
        Assert.True(roll.Wait(5000));
        Assert.Equal(RewardItemType.NoItem, roll.Result);
        Assert.Empty(Engine.Exceptions);
    }

    #region Scene
    /// <summary>The hero ends the spawn clip, walks to the room's exit pet and uses it; the map opens.</summary>
    private static void LeaveByPet()
    {
        // The hero does not take movement until the spawn clip has ended.
        RunManager.Instance.GetActivePlayer().EndSpawn();
        Engine.Frame();
        // Forward input for half a second walks the hero toward the pet, which Scenes places six
        // units ahead in non-combat rooms.
        Engine.Input.Set("Game/Movement", 0f, 1f);
        Engine.Run(0.5f);
        // Input is cleared so the hero stops inside the pet's trigger before interacting.
        Engine.Input.Set("Game/Movement", 0f, 0f);
        Engine.Frame();
        Engine.Input.Press("Game/Interact");
        Engine.Input.Release("Game/Interact");
        // Three seconds let the map open after the interaction.
        Engine.Run(3f);
    }

    [Fact]
    public void CombatRoomRunsItsWavesGivesTheRewardAndThePetOpensTheMapUntilTheLastRoomEndsTheWorld()
    {
        Fresh.Start();
        int wavesStarted = 0;
        List<Event> events = new List<Event>();
        StartRun(true, bus =>
        {
            bus.Subscribe<OnWavesStarted>(e => wavesStarted++);
            bus.Subscribe<OnWavesFinished>(events.Add);
            bus.Subscribe<OnRewardItemPicked>(events.Add);
            bus.Subscribe<OnWorldFinished>(events.Add);
            bus.Subscribe<OnWorldLoaded>(events.Add);
        });
        TreeMapNode[] nodes = Object.FindObjectsOfType<TreeMapNode>().OrderBy(n => n.nodeId).ToArray();
        LeaveByPet();
        Click(nodes[1]);
        Engine.Run(3f);
        WaveManager waves = WorldManager.Instance.GetWaveManager();
        // The room's total enemies and the number of the wave that has been built so far.
        int total = waves.GetCurrentRoomTotalEnemies(), built = waves.GetCurrentWave();
        // Each built wave must account for at least two enemies; for example, one built wave needs
        // a total of two or more.
        Assert.True(built >= 1 && total >= 2 * built);
        Assert.All(waves.GetActiveEnemies(), e => Assert.True(e.gameObject.activeSelf && e.GetCurrentHealth() > 0));

        ClearWaves();
        Assert.Equal(built, wavesStarted);
        RewardItemType reward = nodes[1].GetRewardType();
        // Apart from world loads, only the waves' end has happened: the reward is not picked and
        // the world is not finished.
        Assert.IsType<OnWavesFinished>(Assert.Single(events, e => !(e is OnWorldLoaded)));
        // The dropped reward is the orb with no parent.
        RewardOrb orb = Object.FindObjectsOfType<RewardOrb>().Single(o => o.transform.parent == null);
        Engine.Input.Press("Game/Interact");
        Engine.Run(3f);
        Assert.Equal(reward, events.OfType<OnRewardItemPicked>().Single().ItemType);
        // A destroyed Unity object compares as false, so this checks that picking it removed the
        // orb.
        Assert.False(orb);
        Assert.True(AppController.Instance.GetInputManager().IsInputMapEnabled("TreeMap"));
        // Two nodes are done: the start room and the combat room.
        Assert.Equal(2, RunManager.Instance.GetNodesCompleted());

        // Node 3 is connected from node 1, so this click is accepted.
        Click(nodes[3]);
        Engine.Run(3f);
        Assert.Equal(RoomType.BOSS, WorldManager.Instance.GetActiveRoom().GetRoomType());
        // The boss room is not a combat room, so it has an exit pet, and using it ends the world.
        LeaveByPet();
        Assert.Equal(World.BLOOD, events.OfType<OnWorldFinished>().Single().WorldFinished);
        Assert.Equal(1, RunManager.Instance.GetWorldsCompleted());
        // The node count restarts once a world is finished.
        Assert.Equal(0, RunManager.Instance.GetNodesCompleted());
        Assert.Equal(new[] { Scene.World1, Scene.RunHub }, events.OfType<OnWorldLoaded>().Select(e => e.SceneLoaded));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void HudFollowsHealthPoisonCellsAndTimeAndPopUpsShowWorldAndPickedItems()
    {
        Fresh.Start();
        StartRun(true);
        PlayerBehaviour hero = RunManager.Instance.GetActivePlayer();
        hero.EndSpawn();
        Engine.Run(1f);
        Assert.Equal("world_blood", Named<LocalizeTM>("worldEnterText").localizationKey);

        PlayerAlteredStates states = hero.GetAlteredStates();
        states.ApplyPoison(0f);
        Engine.Run(1f);
        // 30 damage out of 100 leaves 70, which is shown in colour in the text and as 0.7 on the
        // bar.
        hero.ForceReceiveDamage(30f, true);
        AppController.Instance.GetProgressionManager().EarnCells(25);
        AppController.Instance.GetEventManager().Publish(new OnQuestItemPicked(QuestItemType.Egg));
        Engine.Frame();
        Assert.Equal("<color=#ff0d57>70</color>/100", Named<UnityEngine.UI.Text>("healthText").text);
        Assert.Equal(0.7f, Named<MoreMountains.Tools.MMProgressBar>("healthBar").BarProgress, 3);
        Assert.Equal("25", Named<UnityEngine.UI.Text>("cellsText").text);
        Assert.Equal("Egg", Named<LocalizeTM>("itemPopUpKey").GetText());
        Vector3 time = RunManager.Instance.GetRunTimer();
        // The expected text is built from the timer's z component, padded with a leading zero,
        // with hours and minutes still at zero.
        Assert.Equal("<color=#3F455C>00</color> : <color=#3F455C>00</color> : 0" + (int)time.z, RunManager.Instance.GetUIManager().GetHudUI().GetTimerText());
        MoreMountains.Tools.MMProgressBar poison = Named<MoreMountains.Tools.MMProgressBar>("poisonBar");
        // About one second of poison fills the bar to roughly 0.2, checked to one decimal place.
        Assert.Equal(0.2f, poison.BarProgress, 1);

        // Resetting the states hides the bar; poisoning again and waiting brings it back.
        states.ResetAll();
        Assert.False(poison.gameObject.activeSelf);
        states.ApplyPoison(0f);
        Engine.Run(1.5f);
        Assert.True(poison.gameObject.activeSelf && poison.BarProgress > 0f);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PauseStopsTimeShowsCurrenciesAndItemsResumesAndGivingUpEndsTheRun()
    {
        Fresh.Start();
        List<OnRunCompleted> ended = new List<OnRunCompleted>();
        StartRun(true, bus => bus.Subscribe<OnRunCompleted>(ended.Add));
        RunManager.Instance.GetActivePlayer().EndSpawn();
        ProgressionManager progression = AppController.Instance.GetProgressionManager();
        progression.EarnCells(25);
        progression.EarnDNA(130);
        AppController.Instance.GetEventManager().Publish(new OnQuestItemPicked(QuestItemType.Egg));
        Engine.Run(1f);

        Engine.Input.Press("Game/Pause");
        Engine.Run(1f);
        PauseUIController pause = RunManager.Instance.GetUIManager().GetPauseUI();
        // The timer is read after the pause has taken effect and is read again one second later; a
        // time scale of zero keeps it unchanged.
        Vector3 timer = RunManager.Instance.GetRunTimer();
        Engine.Run(1f);
        Assert.True(pause.IsEnabled());
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(timer, RunManager.Instance.GetRunTimer());
        // Counters are zero-padded to five characters: "000" before 25 and "00" before 130.
        Assert.Equal("000<color=#FFFFFF>25</color>", Named<TextMeshProUGUI>("cellsText").text);
        Assert.Equal("00<color=#FFFFFF>130</color>", Named<TextMeshProUGUI>("dnaText").text);
        // RunScene sets every slot's alpha to 0, so the only slot at full alpha is the one that
        // received the egg.
        InventorySlot slot = Object.FindObjectsOfType<InventorySlot>().Single(s => s.GetCanvasGroup().alpha == 1f);
        Assert.Equal(QuestItemType.Egg, slot.GetItem());

        Engine.Input.Press("Menu/Close");
        Engine.Run(1f);
        Assert.False(pause.IsEnabled());
        Assert.Equal(1f, Time.timeScale);
        Assert.True(AppController.Instance.GetInputManager().IsInputMapEnabled("Game"));
        Assert.NotEqual(timer, RunManager.Instance.GetRunTimer());

        Engine.Input.Press("Game/Pause");
        Engine.Run(1f);
        // Giving up counts as a death: the run ends with the player dead and at zero health.
        pause.AbandonButton();
        Engine.Run(1f);
        Assert.True(Assert.Single(ended).PlayerIsDead);
        Assert.Equal(0f, RunManager.Instance.GetActivePlayer().GetCurrentHealth());
        Assert.Empty(Engine.Exceptions);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DeathShowsTheSummarySavesTheStatsAndRetryOrHubLoadsTheNextScene(bool retry)
    {
        Fresh.Start();
        AppController app = StartRun(true);
        LeaveByPet();
        Click(Object.FindObjectsOfType<TreeMapNode>().Single(n => n.nodeId == 1));
        Engine.Run(3f);
        // Killing one enemy before dying gives the summary one threat and the saved stats one
        // kill.
        WorldManager.Instance.GetWaveManager().GetActiveEnemies()[0].ForceReceiveDamage(1000f);
        app.GetProgressionManager().EarnDNA(40);
        RunManager.Instance.GetActivePlayer().ForceReceiveDamage(1000f, true);
        // Four seconds let the death summary appear.
        Engine.Run(4f);

        // Each summary count is zero-padded to six characters, "00000" before 1.
        Assert.Equal("00000<color=#FFFFFF>1</color>", Named<TextMeshProUGUI>("runs").text);
        Assert.Equal("00000<color=#FFFFFF>1</color>", Named<TextMeshProUGUI>("areas").text);
        Assert.Equal("00000<color=#FFFFFF>1</color>", Named<TextMeshProUGUI>("threats").text);
        Assert.Equal("40", Named<TextMeshProUGUI>("genericDNA").text);
        // The duration must read between 10 and 19 seconds, with hours and minutes at zero.
        Assert.Matches("^<color=#292B3C>00</color> : <color=#292B3C>00</color> : 1[0-9]$", Named<TextMeshProUGUI>("duration").text);
        GameStats saved = app.GetProgressionManager().GetDataToSave().gameStats;
        Assert.Equal((1, 1, 1), (saved.timesDead, saved.roomsCleared, saved.enemiesKilled));

        // Retry loads the Run scene again; otherwise the Hub loads. Either way the run's DNA is
        // cleared.
        RunManager.Instance.GetUIManager().GetDeathUI().OpenVirusUnlocksScreen(retry);
        Engine.Run(2f);
        Assert.Equal(retry ? Scene.Run : Scene.Hub, app.GetCurrentScene());
        Assert.Equal(0, app.GetProgressionManager().GetRunDNA());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void RewardOrbsGrantWhatTheirTypeSays()
    {
        Fresh.Start();
        AppController app = StartRun(true);
        PlayerBehaviour hero = RunManager.Instance.GetActivePlayer();
        hero.EndSpawn();
        // 50 damage leaves 50 health, and the health orb's 20 brings it to the expected 70.
        hero.ForceReceiveDamage(50f, true);
        Engine.Run(1f);
        float cells = app.GetProgressionManager().GetCells();
        // All four orbs appear on the hero, so one Interact press picks up every one.
        foreach (RewardItemType type in new[] { RewardItemType.Health, RewardItemType.Cells, RewardItemType.Dna, RewardItemType.Virus })
            RunManager.Instance.CreateReward(type, hero.GetPosition());
        Engine.Run(0.2f);
        Engine.Input.Press("Game/Interact");
        Engine.Run(0.5f);

        Assert.Equal(70f, hero.GetCurrentHealth());
        // The cells orb adds 30, the DNA orb 20 run DNA and the virus orb one sample.
        Assert.Equal(cells + 30, app.GetProgressionManager().GetCells());
        Assert.Equal(20, app.GetProgressionManager().GetRunDNA());
        Assert.Equal(1, app.GetProgressionManager().GetVirusSamples());
        Assert.Empty(Object.FindObjectsOfType<RewardOrb>());
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>The hero's shots kill every enemy of each wave as it comes.</summary>
    internal static void ClearWaves()
    {
        // At most 20 rounds, so a wave that never empties ends the loop instead of hanging the
        // test.
        for (int i = 0; i < 20 && WorldManager.Instance.GetWaveManager().GetActiveEnemies().Count > 0; i++)
        {
            // The loop works on a copy of the list, so the wave manager can change its own list
            // while enemies die.
            foreach (EnemyBehaviour enemy in WorldManager.Instance.GetWaveManager().GetActiveEnemies().ToList()) enemy.ForceReceiveDamage(1000f);
            // Two seconds per round let the next wave spawn before the list is checked again.
            Engine.Run(2f);
        }
    }

    /// <summary>The mouse goes over a map node.</summary>
    private static void Point(TreeMapNode node)
    {
        Engine.Input.MousePosition(Camera.main.WorldToScreenPoint(node.transform.position));
        // One frame lets the hover register before anything else reads it.
        Engine.Frame();
    }

    /// <summary>The mouse goes over a map node and clicks.</summary>
    private static void Click(TreeMapNode node)
    {
        Point(node);
        // Press and release fall on separate frames, so each is seen on its own.
        Engine.Input.Key(KeyCode.Mouse0, true);
        Engine.Frame();
        Engine.Input.Key(KeyCode.Mouse0, false);
        Engine.Frame();
    }

    /// <summary>
    /// Boots, loads the Run scene (with the tutorial done or not) and runs until the first world's room has started.
    /// </summary>
    private static AppController StartRun(bool tutorialDone, Action<IEventBus> listen = null)
    {
        AppController app = Boot.Build();
        // The tutorial is completed before the load, so the run goes to its spawn world instead of
        // the tutorial.
        if (tutorialDone) app.GetProgressionManager().CompleteTutorial();
        listen?.Invoke(app.GetEventManager());
        // The world's tree: start, two rooms side by side, then the boss.
        Engine.RegisterScene((int)Scene.Run, () => RunScene(Scene.World1, map =>
        {
            // The boss node is built first so both side nodes can link to it.
            TreeMapNode boss = Node(map, 3, new Vector3(0f, 0f, 20f));
            return Node(map, 0, Vector3.zero, Node(map, 1, new Vector3(-5f, 0f, 10f), boss), Node(map, 2, new Vector3(5f, 0f, 10f), boss));
        }));
        Engine.RegisterScene((int)Scene.World1, () => WorldScene(true));
        // The tutorial world gets no room prefabs, which is why a run still in the tutorial has no
        // active room.
        Engine.RegisterScene((int)Scene.Tutorial, () => WorldScene(false));
        app.Load(Scene.Run);
        // Five seconds let the first world's room start before the caller's checks.
        Engine.Run(5f);
        return app;
    }
    #endregion
}
