/*
 * Drives whole game scenes through the test engine to check quest-side play: challenge room
 * handicaps, a rotating ray trap, arena rooms, quest items with an NPC dialog and a hero unlock,
 * and the tutorial's stage machine. Every test starts from Fresh.Start and builds its world
 * through Run. Run boots the app, subscribes the shared Seen list to the events the asserts read,
 * registers the Run scene and the spawn world, and plays past the hero's spawn. The Driving
 * helpers then feed inputs, step time and send animation events by hand. Private fields are set
 * with Engine.Wire or read by reflection under their field names, and each test ends by asserting
 * that Engine.Exceptions stayed empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dorradex.Managers;
using Localization;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;
using static Scenes;
using Object = UnityEngine.Object;

public class QuestTests
{
    /// <summary>
    /// Each data value picks both the handicap kind from the kinds array and the handicap's id. The
    /// asserts below check that only that handicap had its effect: 0 shows the teleport particles,
    /// 1 slows the parried shot, 2 slows the hero and 3 raises spikes.
    /// </summary>
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    public void ChallengeRoomAppliesItsHandicapWhileItsWavesRunAndLiftsItWhenTheyFinish(int handicap)
    {
        Fresh.Start();
        // The order of this array must match the index checks below, or every case would assert
        // the wrong effect.
        Type[] kinds = { typeof(RandomTeleportHandicap), typeof(SlowDeflectionsHandicap), typeof(SlowHandicap), typeof(SpikesHandicap) };
        // The chosen handicap is the world's only handicap prefab, so the challenge room entered
        // next can only use that one.
        Run(Scene.World1, world => Engine.Wire(world, "handicapPrefabs", new List<RoomHandicap> { Handicap(kinds[handicap], handicap) }));
        PlayerBehaviour hero = RunManager.Instance.GetActivePlayer();
        // The speed is taken before entering the room so the end of the test can prove the slow
        // was fully lifted.
        float speed = hero.GetCurrentSpeed();
        Enter(RoomType.CHALLENGE);
        Assert.Equal(RoomType.CHALLENGE, WorldManager.Instance.GetActiveRoom().GetRoomType());
        // The slow applies on entry, before any wave starts; the other three handicaps leave the
        // hero unslowed.
        Assert.Equal(handicap == 2, hero.GetAlteredStates().IsSlowed);
        // Six seconds let the room's waves begin. Exactly one OnWavesStarted must have been seen,
        // and no log may report a coroutine that failed to start.
        Engine.Run(6f);
        Assert.Single(Seen.OfType<OnWavesStarted>());
        Assert.DoesNotContain(Engine.Logs, l => l.Contains("Coroutine couldn't be started"));
        // A hand-made enemy projectile at speed 20 is published as parried. After one frame, the
        // slow deflections handicap must leave it at 15; every other handicap leaves it at 20.
        ProjectileBehaviour shot = Object.Instantiate(DS(typeof(ProjectileBehaviour), Source.Enemy)).GetComponent<ProjectileBehaviour>();
        shot.gameObject.SetActive(true);
        shot.SetSpeed(20f);
        AppController.Instance.GetEventManager().Publish(new OnPlayerParry(shot));
        Engine.Frame();
        Assert.Equal(handicap == 1 ? 15f : 20f, shot.GetSpeed());
        Assert.Equal(handicap == 0, Playing("teleportPS"));
        // A spike only counts if it is an active area dealing 15 damage within 7 units of the
        // hero, which ties it to this handicap's rise near the player.
        Assert.Equal(handicap == 3, Spikes().Any(s => s.GetDamage() == 15f && Vector3.Distance(s.GetPosition(), hero.GetPosition()) < 7f));

        // Clearing the waves must publish exactly one OnWavesFinished, which is what lifts the
        // handicap.
        RunTests.ClearWaves();
        Assert.Single(Seen.OfType<OnWavesFinished>());
        // The spike count is taken when the waves end. Over the next 11 seconds it may shrink but
        // never grow, so no new spikes rise after the room is done.
        int spikes = Spikes().Count();
        Engine.Run(11f);
        Assert.False(hero.GetAlteredStates().IsSlowed);
        Assert.Equal(speed, hero.GetCurrentSpeed());
        Assert.False(Playing("teleportPS"));
        Assert.True(Spikes().Count() <= spikes);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void RayTrapHurtsThePlayerWhoTouchesItAndStopsWhenTheWavesFinish()
    {
        Fresh.Start();
        // The trap prefab's Ray child is built by hand. It is a kinematic trigger sphere of radius
        // 1.5 on the Damage Source layer, 4 units ahead of the trap, carrying an enemy
        // AreaBehaviour and a LaserTrap.
        GameObject trap = Engine.Prefab("RayTrap", typeof(RotatingRayTrap));
        GameObject ray = Child(trap, "Ray");
        ray.transform.localPosition = new Vector3(0f, 0f, 4f);
        ray.layer = LayerMask.NameToLayer("Damage Source");
        ray.AddComponent<SphereCollider>().isTrigger = true;
        ray.GetComponent<SphereCollider>().radius = 1.5f;
        ray.AddComponent<Rigidbody>().isKinematic = true;
        Fill(ray.AddComponent<AudioEntity>());
        Fill(Engine.Wire(ray.AddComponent<AreaBehaviour>(), "initialSource", Source.Enemy));
        ray.AddComponent<LaserTrap>();
        Fill(Engine.Wire(trap.GetComponent<RotatingRayTrap>(), "raysList", new List<GameObject> { ray }));
        // The trap is wrapped as the world's only combat room prefab, so entering a combat room
        // spawns it.
        Run(Scene.World1, world => Engine.Wire(world, "combatRoomPrefabs", new List<GameObject> { Room<CombatRoomController>(trap) }));
        PlayerBehaviour hero = RunManager.Instance.GetActivePlayer();
        Enter(RoomType.COMBAT);
        Engine.Run(1f);

        // Walking forward for 0.4 s reaches the ray. It must hit exactly once, through its
        // AreaBehaviour, leaving 90 health.
        Walk(0f, 1f, 0.4f);
        OnPlayerHit hit = Assert.Single(Seen.OfType<OnPlayerHit>());
        Assert.IsType<AreaBehaviour>(hit.DamageSource);
        Assert.Equal(90f, hero.GetCurrentHealth());
        // The hero steps back, the waves are cleared and the hero walks in again. There must be no
        // second hit, and every LaserTrap must be gone.
        Walk(0f, -1f, 0.4f);
        RunTests.ClearWaves();
        Walk(0f, 1f, 0.4f);
        Engine.Run(1f);
        Assert.Single(Seen.OfType<OnPlayerHit>());
        Assert.Empty(Object.FindObjectsOfType<LaserTrap>());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ArenaStartClosesTheDoorStartsItsForcedWavesAndClearingThemRevealsTheReward()
    {
        Fresh.Start();
        GameObject room = Room<ArenaRoomController>();
        ArenaRoomController arena = room.GetComponent<ArenaRoomController>();
        // The fields door and arenaReward are wired to children of the same names, so
        // transform.Find below reaches the same objects in the spawned copy.
        foreach (string f in new[] { "door", "arenaReward" }) Engine.Wire(arena, f, Child(room, f));
        Engine.Wire(arena, "roomCentre", Child(room, "Centre").transform);
        // The arena pulls the hero to this centre at z 2 when it starts, which is checked after
        // the interaction.
        room.transform.Find("Centre").position = new Vector3(0f, 0f, 2f);
        // The door and the reward start hidden. The test then expects the door shown during the
        // fight and replaced by the reward after it.
        room.transform.Find("door").gameObject.SetActive(false);
        room.transform.Find("arenaReward").gameObject.SetActive(false);
        // The start interactive sits on the room's Base child 4 units ahead, within reach of a
        // short forward walk.
        ArenaStartInteractive start = Interactive<ArenaStartInteractive>(room.transform.Find("Base").gameObject, new Vector3(0f, 0f, 4f));
        Engine.Wire(start, "arena", arena);
        // The arena is the world's only quest room prefab. The active room after Run is its
        // spawned copy, so it is fetched again here because the references wired above point into
        // the prefab.
        Run(Scene.World1, world => Engine.Wire(world, "questRoomPrefabs", new List<GameObject> { room }));
        arena = (ArenaRoomController)WorldManager.Instance.GetActiveRoom();
        GameObject door = arena.transform.Find("door").gameObject, reward = arena.transform.Find("arenaReward").gameObject;
        // There are no enemies before the interaction, because the arena's waves only start when
        // they are forced.
        Assert.Empty(WorldManager.Instance.GetWaveManager().GetActiveEnemies());

        // A 0.4 s forward walk puts the hero inside the start trigger, and Interact starts the
        // arena.
        Walk(0f, 1f, 0.4f);
        Press("Game/Interact");
        Engine.Run(3f);
        Assert.True(door.activeSelf);
        Assert.Equal(2f, RunManager.Instance.GetActivePlayer().GetPosition().z, 1);
        Assert.Single(Seen.OfType<OnWavesStarted>());
        // After three seconds only one waves-started event has fired, yet the wave manager already
        // reports wave 3. Clearing then raises the started count to 3.
        Assert.Equal(3, WorldManager.Instance.GetWaveManager().GetCurrentWave());
        Assert.False(reward.activeSelf);

        RunTests.ClearWaves();
        Engine.Run(3f);
        Assert.Equal(3, Seen.OfType<OnWavesStarted>().Count());
        Assert.False(door.activeSelf);
        Assert.True(reward.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void QuestItemGoesToTheInventoryTheNpcAnswerTakesItAndTheUnlockCompletesTheQuestAndUnlocksTheHero()
    {
        // The saved data string from this start is passed back to Fresh.Start at the end, to
        // reboot and read what the run saved.
        string data = Fresh.Start();
        InsightItem insight = null;
        AppController app = Run(Scene.World1, scene: world =>
        {
            // Engine.Wire returns the component it wired, which lets one chain set both item and
            // insight. Insight (4, 1) is matched below as quest 4, insight 1.
            Engine.Wire(Engine.Wire(Interactive<QuestItem>(world, new Vector3(0f, 0f, 10f)), "item", QuestItemType.Battery), "insight", new Vector2(4f, 1f));
            Engine.Wire(Interactive<InteractiveDialog>(world, new Vector3(10f, 0f, 0f)), "dialog", Resources.Load<DialogSO>("Dialogs/Robot"));
            // The character unlock also gets a plain InteractiveObject at the origin, wired
            // through the oogles field.
            Engine.Wire(Interactive<CharacterUnlock>(world, new Vector3(-10f, 0f, 0f), Interactive<InteractiveObject>(world, Vector3.zero)), "character", CharacterType.Gunslinger);
            // The InsightItem for quest 4 holds two localized text slots. After the battery is
            // picked, the slot at index 1 must carry the key quest_4_insight_1.
            insight = Child(world, "Quest4").AddComponent<InsightItem>();
            Engine.Wire(insight, "questId", 4);
            Engine.Wire(insight, "insights", Enumerable.Range(0, 2).Select(i => Child(Child(world, "Insight" + i), "Text", typeof(TMPro.TextMeshProUGUI), typeof(LocalizeTM)).GetComponent<LocalizeTM>()).ToList());
            Fill(insight);
        });
        ProgressionManager progression = app.GetProgressionManager();
        PlayerBehaviour hero = RunManager.Instance.GetActivePlayer();

        // Picking the battery must add it to progression, show its inventory slot at alpha 1 and
        // acquire insight (4, 1).
        Use(hero, new Vector3(0f, 0f, 10f));
        Assert.Equal(QuestItemType.Battery, Assert.Single(Seen.OfType<OnQuestItemPicked>()).Item);
        Assert.True(progression.PlayerHasItem(QuestItemType.Battery));
        Assert.Contains(Object.FindObjectsOfType<InventorySlot>(), s => s.GetItem() == QuestItemType.Battery && s.GetCanvasGroup().alpha == 1f);
        Assert.Equal((4, 1), (Assert.Single(Seen.OfType<OnInsightAcquired>()).QuestId, Seen.OfType<OnInsightAcquired>().Single().InsightId));
        Assert.Equal("quest_4_insight_1", ((List<LocalizeTM>)typeof(InsightItem).GetField("insights", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(insight))[1].localizationKey);

        Use(hero, new Vector3(10f, 0f, 0f));
        // The Robot dialog's Answer0 is chosen, then Space is pressed and the dialog plays out.
        // After that the battery must be gone from progression and from every fully shown slot.
        Object.FindObjectsOfType<DialogButton>().Single(b => b.name == "Answer0").ButtonPressed();
        Engine.Run(1f);
        Engine.Input.Key(KeyCode.Space, true);
        Engine.Frame();
        Engine.Input.Key(KeyCode.Space, false);
        Engine.Run(1f);
        Assert.False(progression.PlayerHasItem(QuestItemType.Battery));
        Assert.DoesNotContain(Object.FindObjectsOfType<InventorySlot>(), s => s.GetItem() == QuestItemType.Battery && s.GetCanvasGroup().alpha == 1f);

        // Using the unlock completes quest 3, a different id from the quest 4 used by the insight.
        Use(hero, new Vector3(-10f, 0f, 0f));
        Assert.Equal(3, Assert.Single(Seen.OfType<OnQuestCompleted>()).QuestId);
        // Rebooting from the saved data proves that quest 3, insight (4, 1) and the Gunslinger
        // unlock were written to the save, not only held in memory.
        Fresh.Start(data);
        progression = Boot.Build().GetProgressionManager();
        Assert.True(progression.CheckQuestCompleted(3) && progression.CheckInsightDiscovered(4, 1));
        Assert.True(progression.IsCharacterUnlocked(CharacterType.Gunslinger));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TutorialStagesUnlockTheirAbilityCountTheirGoalAndTheExitCompletesTheTutorialAndEndsTheRun()
    {
        string data = Fresh.Start();
        TutorialManager tutorial = null;
        List<EnemyBehaviour> bots = null;
        List<GameObject> skills = null;
        GameObject bomb = null;
        // tutorialDone false skips CompleteTutorial, so the tutorial runs in the Tutorial scene
        // spawned here.
        Run(Scene.Tutorial, tutorialDone: false, scene: world =>
        {
            // The floor is a 100 by 100 box on the Mouse Raycast layer. With centre y -0.5 and
            // height 1, its top sits at y 0, which gives mouse aiming a surface to hit.
            GameObject floor = Child(world, "Floor");
            floor.layer = LayerMask.NameToLayer("Mouse Raycast");
            (floor.AddComponent<BoxCollider>().center, floor.GetComponent<BoxCollider>().size) = (new Vector3(0f, -0.5f, 0f), new Vector3(100f, 1f, 100f));
            GameObject go = Child(world, "Tutorial");
            // The tutorial object stays inactive until every field is wired. It is activated at
            // the end, so its start-up code sees a complete setup.
            go.SetActive(false);
            go.AddComponent<Rigidbody>().isKinematic = true;
            tutorial = go.AddComponent<TutorialManager>();
            // There are two movement points, first 4 ahead at z 4, then 4 to the right at x 4,
            // reached in order by the two Walk calls below.
            Engine.Wire(tutorial, "movementPoints", new[] { new Vector3(0f, 0f, 4f), new Vector3(4f, 0f, 4f) }.Select(p => Point(go, p)).ToList());
            // The goal counts are two dashes, two deflects, one aura deflect and one boomerang
            // deflect. The number of inputs the test gives in each stage below follows these
            // counts.
            foreach ((string f, int n) in new[] { ("timesToDash", 2), ("timesToDeflect", 2), ("timesToDeflectAura", 1), ("timesToDeflectBoomerang", 1) }) Engine.Wire(tutorial, f, n);
            GameObject bombPrefab = DS(typeof(ProjectileBehaviour), Source.Enemy);
            Engine.Wire(bombPrefab.GetComponent<ProjectileBehaviour>(), "initialDeflectable", true);
            // The bomb is a deflectable enemy projectile kept inactive 2 units ahead, for the aura
            // stage to show.
            bomb = Object.Instantiate(bombPrefab, go.transform);
            bomb.transform.position = new Vector3(0f, 0f, 2f);
            bomb.SetActive(false);
            Engine.Wire(tutorial, "bombsDS", new List<DamageSource> { bomb.GetComponent<DamageSource>() });
            // Two skill objects start hidden. The skill stage must show them, and they must be
            // destroyed by the time combat1 begins.
            skills = new List<GameObject> { Child(go, "Skill"), Child(go, "Skill") };
            skills.ForEach(s => s.SetActive(false));
            Engine.Wire(tutorial, "skills", skills);
            bots = Enumerable.Range(0, 3).Select(i => Dummy(world)).ToList();
            // enemiesCombat1 to 3 take the first one, two and three dummies, so each combat round
            // uses the earlier round's dummies plus one more.
            for (int i = 1; i <= 3; i++) Engine.Wire(tutorial, "enemiesCombat" + i, bots.Take(i).ToList());
            Fill(tutorial);
            go.SetActive(true);
        });
        PlayerBehaviour hero = RunManager.Instance.GetActivePlayer();
        // Reads the private stage field by reflection and turns it into its name, so the asserts
        // compare strings.
        string Stage() => typeof(TutorialManager).GetField("stage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tutorial).ToString();
        // The counter text begins with the current count, so 2 of 2 dashes starts with "2" and
        // StartsWith checks only that count.
        string Counter() => Object.FindObjectsOfType<TMPro.TextMeshProUGUI>().Single(t => t.name == "instructionCounter").text;

        Assert.Equal("movement", Stage());
        // In the movement stage the hero can neither attack nor deflect; later stages grant each
        // ability.
        Assert.False(hero.CanAttack() || hero.GetDeflectStats().canDeflect);
        Walk(0f, 1f, 0.6f);
        Walk(1f, 0f, 0.6f);
        Assert.Equal("dash", Stage());
        Engine.Run(2f);
        // Two dashes 0.3 s apart meet timesToDash of 2, so the counter reads 2 of 2.
        for (int i = 0; i < 2; i++) { Press("Game/Dash"); Engine.Run(0.3f); }
        Assert.Equal("2<color=#FFFFFF> / 2</color>", Counter());
        Engine.Run(2.5f);

        Assert.Equal("deflect", Stage());
        Assert.True(hero.GetDeflectStats().canDeflect);
        // Two parries of the first dummy meet timesToDeflect of 2. The stage moves to nonDeflect
        // and that dummy is switched off.
        Parry(hero, bots[0]);
        Assert.StartsWith("1<", Counter());
        Parry(hero, bots[0]);
        Assert.Equal("nonDeflect", Stage());
        Assert.False(bots[0].gameObject.activeSelf);
        Engine.Run(2f);
        Parry(hero, bots[1]);
        Assert.StartsWith("0<", Counter());
        // Together with the parry above, four parries of the second dummy end nonDeflect.
        for (int i = 0; i < 3; i++) Parry(hero, bots[1]);
        Assert.Equal("deflectAura", Stage());
        Engine.Run(2f);
        // The aura stage shows the bomb, and one deflect meets timesToDeflectAura of 1.
        Assert.True(bomb.activeSelf);
        Deflect(hero);
        Engine.Run(0.5f);
        Assert.Equal("attack", Stage());
        Engine.Run(2f);
        Assert.True(hero.CanAttack());
        // The attack stage ends once the third dummy dies, checked after a single frame.
        bots[2].ForceReceiveDamage(1000f);
        Engine.Frame();
        Assert.Equal("deflectBoomerang", Stage());
        Engine.Run(2f);
        // An attack followed by a deflect 0.75 s later meets timesToDeflectBoomerang of 1.
        Attack(hero);
        Engine.Run(0.75f);
        Deflect(hero);
        Engine.Run(0.5f);
        Assert.Equal("active", Stage());
        Engine.Run(3f);

        // The active stage needs Active pressed and then two attacks.
        Press("Game/Active");
        Attack(hero);
        Engine.Run(0.5f);
        Attack(hero);
        Engine.Run(1f);
        Assert.Equal("skill", Stage());
        Engine.Run(2f);
        Assert.All(skills, s => Assert.True(s.activeSelf));
        IEventBus bus = AppController.Instance.GetEventManager();
        // Each of these stages advances only through the pause menu. A DNA piece is created and
        // placed while paused, the stage must not change while the menu is open, and it must
        // change within 2 s of Menu/Close.
        foreach (string next in new[] { "alteration", "combat1" })
        {
            Press("Game/Pause");
            bus.Publish(new OnDnaPieceCreated());
            bus.Publish(new OnDnaPiecePlaced(null));
            Engine.Run(0.5f);
            Assert.NotEqual(next, Stage());
            Press("Menu/Close");
            Engine.Run(2f);
            Assert.Equal(next, Stage());
        }
        // Assert.False on a Unity object is true once it is destroyed, so both skills must be
        // gone.
        Assert.All(skills, s => Assert.False(s));
        // Round i needs its first i dummies active, kills them all and waits 2 s. After round 3
        // the stage is exit.
        for (int i = 1; i <= 3; i++)
        {
            Assert.True(bots.Take(i).All(b => b.gameObject.activeSelf));
            foreach (EnemyBehaviour bot in bots.Take(i)) bot.ForceReceiveDamage(1000f);
            Engine.Run(2f);
        }
        Assert.Equal("exit", Stage());
        // Walking into the exit must make OnRunCompleted the last event seen.
        Walk(0f, 1f, 0.6f);
        Assert.IsType<OnRunCompleted>(Seen.Last());
        Assert.Empty(Engine.Exceptions);
        // Rebooting from the saved data proves the tutorial was saved as completed, with the game
        // at STAGE_ZERO.
        Fresh.Start(data);
        ProgressionManager saved = Boot.Build().GetProgressionManager();
        Assert.True(saved.IsTutorialCompleted() && saved.GetGameStage() == GameStage.STAGE_ZERO);
    }

    #region Scene
    /// <summary>
    /// Collects the events caught by Run's subscriptions in publish order. The list is static and
    /// shared by every test here, and each Run clears it before subscribing again.
    /// </summary>
    private static readonly List<Dorradex.Managers.Event> Seen = new List<Dorradex.Managers.Event>();

    /// <summary>
    /// Boots and starts a run in the given world scene (the first world's, its manager set up by world, then scene);
    /// the hero ends its spawn.
    /// </summary>
    private static AppController Run(Scene spawn, Action<WorldManager> world = null, bool tutorialDone = true, Action<GameObject> scene = null)
    {
        // Clearing first keeps events from an earlier test out of this test's asserts.
        Seen.Clear();
        AppController app = Boot.Build();
        // tutorialDone false skips CompleteTutorial, which is how the tutorial test reaches the
        // Tutorial scene.
        if (tutorialDone) app.GetProgressionManager().CompleteTutorial();
        IEventBus bus = app.GetEventManager();
        // The subscriptions are made before app.Load, so events published while the scenes load
        // are caught as well.
        bus.Subscribe<OnWavesStarted>(Seen.Add);
        bus.Subscribe<OnWavesFinished>(Seen.Add);
        bus.Subscribe<OnQuestItemPicked>(Seen.Add);
        bus.Subscribe<OnQuestCompleted>(Seen.Add);
        bus.Subscribe<OnInsightAcquired>(Seen.Add);
        bus.Subscribe<OnRunCompleted>(Seen.Add);
        bus.Subscribe<OnPlayerHit>(Seen.Add);
        // Scenes are built by handlers registered under their scene number. The Run scene is built
        // toward spawn, and spawn's handler builds the world, applies world through WorldScene,
        // then calls scene on the world object.
        Engine.RegisterScene((int)Scene.Run, () => RunScene(spawn));
        Engine.RegisterScene((int)spawn, () =>
        {
            GameObject go = WorldScene(true, world);
            scene?.Invoke(go);
        });
        app.Load(Scene.Run);
        // Five seconds cover both scene loads. EndSpawn then lets the hero act, and half a second
        // lets it settle.
        Engine.Run(5f);
        RunManager.Instance.GetActivePlayer().EndSpawn();
        Engine.Run(0.5f);
        return app;
    }

    /// <summary>
    /// Builds a child named after T at the given spot, with a radius 2 trigger sphere wired as its
    /// trigger field. oogles is wired only when given, and Fill's result is returned as the
    /// component.
    /// </summary>
    private static T Interactive<T>(GameObject parent, Vector3 at, InteractiveObject oogles = null) where T : InteractiveObject
    {
        GameObject go = Child(parent, typeof(T).Name);
        go.transform.position = at;
        SphereCollider trigger = go.AddComponent<SphereCollider>();
        trigger.isTrigger = true;
        trigger.radius = 2f;
        T obj = Engine.Wire(go.AddComponent<T>(), "trigger", trigger);
        if (oogles != null) Engine.Wire(obj, "oogles", oogles);
        return Fill(obj);
    }

    /// <summary>
    /// Builds a prefab of the given handicap kind and wires its id. The teleport kind also gets a
    /// teleportPS particle prefab, and the spikes kind gets its rise area, a marker particle prefab
    /// and numSpikes of 4.
    /// </summary>
    private static RoomHandicap Handicap(Type kind, int id)
    {
        GameObject go = Engine.Prefab(kind.Name, kind);
        RoomHandicap handicap = (RoomHandicap)go.GetComponent(kind);
        Engine.Wire(handicap, "id", id);
        if (handicap is RandomTeleportHandicap) Engine.Wire(handicap, "teleportPS", Engine.Prefab("teleportPS", typeof(ParticleSystem)));
        if (handicap is SpikesHandicap)
        {
            Engine.Wire(handicap, "spikeRiseDS", DS(typeof(AreaBehaviour), Source.Enemy));
            Engine.Wire(handicap, "dsMarkerFX", Engine.Prefab("markerPS", typeof(ParticleSystem)));
            Engine.Wire(handicap, "numSpikes", 4);
        }
        return handicap;
    }

    /// <summary>A tutorial movement point: a trigger, hidden until its turn.</summary>
    private static Collider Point(GameObject tutorial, Vector3 at)
    {
        GameObject point = Child(tutorial, "Point");
        point.transform.position = at;
        SphereCollider trigger = point.AddComponent<SphereCollider>();
        trigger.isTrigger = true;
        point.SetActive(false);
        return trigger;
    }

    /// <summary>A training dummy placed in the scene, asleep until the tutorial wakes it: it shoots deflectable bullets.</summary>
    private static EnemyBehaviour Dummy(GameObject world)
    {
        GameObject go = Child(world, "DummyBot");
        // The dummy is kept inactive while its components are added and wired.
        go.SetActive(false);
        foreach (Type t in new[] { typeof(Rigidbody), typeof(UnityEngine.AI.NavMeshAgent), typeof(AudioEntity), typeof(EnemyAlteredStates) }) go.AddComponent(t);
        DummyBot bot = Engine.Wire(go.AddComponent<DummyBot>(), "enemyType", (EnemyType)40);
        GameObject mesh = Child(go, "Mesh");
        mesh.AddComponent<Animator>();
        // The mesh's animation-events component points back to the bot, so Parry's ShootEvent
        // message sent to the mesh makes this bot shoot.
        Engine.Wire(mesh.AddComponent<DummyBotAnimationEvents>(), "owner", bot);
        Engine.Wire(bot, "mesh", mesh);
        GameObject bullet = DS(typeof(ProjectileBehaviour), Source.Enemy, 3f);
        // The bullet is made deflectable, so the hero's deflects in Parry can turn it.
        Engine.Wire(bullet.GetComponent<ProjectileBehaviour>(), "initialDeflectable", true);
        Engine.Wire(bot, "damageSource", bullet);
        Engine.Wire(bot, "numInstances", 3);
        EnemyHud hud = Child(go, "Hud").AddComponent<EnemyHud>();
        Engine.Wire(bot, "enemyHud", Fill(Engine.Wire(hud, "billboard", hud.gameObject.AddComponent<Billboard>())));
        Fill(go.GetComponent<AudioEntity>());
        // Fill's result is the bot, placed at z 6.
        Fill(bot).transform.position = new Vector3(0f, 0f, 6f);
        return bot;
    }

    #endregion

    #region Driving
    /// <summary>
    /// Holds the movement input at (x, z) for the given seconds, then releases it and waits half a
    /// second so the hero stops before the next step.
    /// </summary>
    private static void Walk(float x, float z, float seconds)
    {
        Engine.Input.Set("Game/Movement", x, z);
        Engine.Run(seconds);
        Engine.Input.Set("Game/Movement", 0f, 0f);
        Engine.Run(0.5f);
    }

    /// <summary>The hero aims ahead, presses Attack and, if it took the swing, its clip throws.</summary>
    private static void Attack(PlayerBehaviour hero)
    {
        // Aims at a point 8 units ahead along z by moving the mouse to that point's screen
        // position. One frame passes before the press, so the aim is read first.
        Engine.Input.MousePosition(Camera.main.WorldToScreenPoint(hero.GetPosition() + new Vector3(0f, 0f, 8f)));
        Engine.Frame();
        Press("Game/Attack");
        // Reads the private isAttacking flag. The Attack and EndAttack animation events are sent
        // by hand only when the press really started an attack.
        if ((bool)typeof(PlayerBehaviour).GetField("isAttacking", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hero))
        {
            Anim(hero, "Attack");
            Anim(hero, "EndAttack");
        }
    }

    /// <summary>The hero aims ahead, presses Deflect and its clip opens the shield, then closes it.</summary>
    private static void Deflect(PlayerBehaviour hero)
    {
        Engine.Input.MousePosition(Camera.main.WorldToScreenPoint(hero.GetPosition() + new Vector3(0f, 0f, 8f)));
        Engine.Frame();
        Press("Game/Deflect");
        // The shield stays open for 0.3 s between the Deflect and EndDeflect events.
        Anim(hero, "Deflect");
        Engine.Run(0.3f);
        Anim(hero, "EndDeflect");
    }

    /// <summary>The dummy's clip fires its shot and the hero deflects in time; then the cooldown passes.</summary>
    private static void Parry(PlayerBehaviour hero, EnemyBehaviour bot)
    {
        // The deflect comes 0.1 s after the shot, and the 0.6 s wait after it lets the next parry
        // start clean.
        bot.GetMesh().SendMessage("ShootEvent");
        Engine.Run(0.1f);
        Deflect(hero);
        Engine.Run(0.6f);
    }

    /// <summary>The hero stands by an interactive object and presses Interact.</summary>
    private static void Use(PlayerBehaviour hero, Vector3 at)
    {
        // Waiting 0.2 s lets the trigger register the hero before Interact, and 1 s lets the
        // interaction play out.
        hero.SetPosition(at);
        Engine.Run(0.2f);
        Press("Game/Interact");
        Engine.Run(1f);
    }

    /// <summary>The hero leaves the room (the exit cutscene hides it, the map clears the room) and the map's node sends it to a room of the type.</summary>
    private static void Enter(RoomType type)
    {
        // The hero is hidden before ClearRoom. After a second, TeleportToRoom takes a random room
        // of the type, with 0 passed and a Cells reward, and 2 s let it load.
        RunManager.Instance.GetActivePlayer().gameObject.SetActive(false);
        WorldManager.Instance.ClearRoom();
        Engine.Run(1f);
        WorldManager.Instance.TeleportToRoom(WorldManager.Instance.GetRandomRoom(type, 0), RewardItemType.Cells);
        Engine.Run(2f);
    }

    /// <summary>
    /// The name is matched by prefix, so spawned copies, which Unity names with an added suffix,
    /// are found too.
    /// </summary>
    private static bool Playing(string name) => Object.FindObjectsOfType<ParticleSystem>().Any(p => p.name.StartsWith(name) && p.isPlaying);

    /// <summary>
    /// Counts only active areas whose name starts with AreaBehaviour, so the ray trap's area on its
    /// Ray child is never counted.
    /// </summary>
    private static IEnumerable<AreaBehaviour> Spikes() => Object.FindObjectsOfType<AreaBehaviour>().Where(a => a.gameObject.activeInHierarchy && a.name.StartsWith("AreaBehaviour"));
    #endregion
}
