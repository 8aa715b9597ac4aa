/*
 * Exercises enemies and boss rooms end to end: each test builds a Run scene by hand, spawns a
 * wired enemy prefab, and then plays the enemy's animation events directly instead of waiting for
 * an animator. After that it advances the engine clock and checks positions, live damage sources,
 * health, HUD values and recorded events. RunScene, Prefab, Bullet and Parts build the scene, fill
 * the components' serialized fields and subscribe the recorder. Spawn and BossRoom place an enemy
 * the way the world manager would. Shot and Clip then drive the fight. The recorded events and the
 * player object live in static fields that RunScene resets, so the tests rely on running one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using static Scenes;

/// <summary>
/// Holds the static Seen list and player object, which RunScene replaces on every scene build, and
/// the private helpers all the tests share.
/// </summary>
public class EnemyTests
{
    /// <summary>
    /// Collects every event of the six types that RunScene subscribes; it is cleared each time a
    /// Run scene is built, so it only holds the current test's events.
    /// </summary>
    private static readonly List<Dorradex.Managers.Event> Seen = new List<Dorradex.Managers.Event>();
    private static GameObject player;

    /// <summary>clips: the attack clip's events (played at clipAt s), then after "|" the death clip's; shots: 0
    /// none, 1 one flies just after the attack event, 2 they hit the player.</summary>
    [Theory]
    [InlineData(typeof(Cell), 0, "ShootEvent", 2, true)]
    [InlineData(typeof(Blob), 10, "ShootEvent", 1, true)]
    [InlineData(typeof(Spiky), 12, "ShootEvent", 1, false)]
    [InlineData(typeof(BloodLeech), 14, "ShootEvent", 2, true)]
    [InlineData(typeof(Ermit), 20, "ShootEvent", 1, false)]
    [InlineData(typeof(Fred), 23, "ShootEvent", 2, true)]
    [InlineData(typeof(Dreggbird), 24, "ShootEvent", 1, true)]
    [InlineData(typeof(Volt), 30, "ShootEvent", 1, true)]
    [InlineData(typeof(Wavecoil), 33, "", 2, true)]
    [InlineData(typeof(Aidbot), 35, "ShootEvent", 1, true)]
    [InlineData(typeof(DummyBot), 40, "ShootEvent", 2, false)]
    [InlineData(typeof(Wraith), 1, "ShootEvent", 2, true)]
    [InlineData(typeof(Goreslug), 13, "ShootEvent", 2, true)]
    [InlineData(typeof(Lamprea), 15, "ShootEvent", 1, true)]
    [InlineData(typeof(Mole), 21, "ShootEvent", 1, false, 4f)]
    [InlineData(typeof(Grage), 22, "ShootEvent", 2, true)]
    [InlineData(typeof(Turret), 31, "", 2, true)]
    [InlineData(typeof(WattTF), 32, "ShootEvent", 2, false)]
    [InlineData(typeof(DefleKT), 34, "ShootEvent", 2, true)]
    [InlineData(typeof(ShootingWall), 41, "", 0, false)]
    [InlineData(typeof(ShootingTentacle), 102, "ShootEvent|DisableEntityEvent", 2, false)]
    public void EnemySeesChasesShootsTakesHitsAndDies(Type kind, int id, string clips, int shots, bool walks, float clipAt = 2f)
    {
        // Each case starts from a fresh engine; Spawn then builds the Run scene because no
        // WorldManager exists yet.
        Fresh.Start();
        EnemyBehaviour enemy = Spawn(kind, id, new Vector3(0, 0, 8));
        Engine.Run(clipAt);
        // Only the part of clips before any "|" is played here, so "ShootEvent|DisableEntityEvent"
        // sends just ShootEvent as the attack.
        Clip(enemy, clips.Split('|')[0]);
        // Records where the enemy stood when it fired, so the walking check can compare later
        // distances to the player against this point.
        Vector3 shotFrom = enemy.transform.position;
        Engine.Run(0.1f);
        // One tenth of a second after the attack events, this looks for any active damage source
        // owned by an enemy; the result is the "flying" case of the shots column.
        bool flying = UnityEngine.Object.FindObjectsOfType<DamageSource>().Any(d => d.GetSource() == Source.Enemy);
        Engine.Run(1.4f);
        // An enemy counts as walking when, 1.5 s after firing, it is more than 0.5 units closer to
        // the player than it was at the shot. For example, 8 units at the shot and 7.2 units later
        // satisfies this.
        Assert.Equal(walks, (enemy.transform.position - player.transform.position).magnitude < (shotFrom - player.transform.position).magnitude - 0.5f);
        Engine.Run(3f);
        // The hit case requires a recorded player collision whose hitbox is the player's own child
        // collider, not just any collider.
        bool hit = Seen.Any(e => e is OnDamageSourcePlayerCollide p && p.PlayerHitbox == player.GetComponentInChildren<Collider>());
        // shots selects the expectation: 0 means nothing flew and nothing hit, 1 means something
        // was in the air right after the attack, and 2 means a hit on the player was recorded.
        Assert.True(shots == 0 ? !flying && !hit : shots == 1 ? flying : hit);

        // The damage checks read the health before the hit, so they hold whatever the enemy's
        // maximum is.
        float health = enemy.GetCurrentHealth();
        Shot(enemy, 10);
        Assert.Equal(health - 10, enemy.GetCurrentHealth());
        // The enemy's HUD must show the new health on a slider and the damage as a "10" text mesh.
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Slider>(), s => s.value == health - 10);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<TextMesh>(), t => t.text == "10");
        Assert.Contains(Seen, e => e is OnEnemyHit h && h.Enemy == enemy);
        Shot(enemy, 1000);
        // Appending "|" makes index 1 exist for every case. Without a death clip this yields ""
        // and sends nothing; for the tentacle it yields "DisableEntityEvent".
        Clip(enemy, (clips + "|").Split('|')[1]);
        Assert.False(enemy.gameObject.activeSelf);
        Assert.Contains(Seen, e => e is OnEnemyDeath d && d.Enemy == enemy);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// Plays a blood bomb's leap events and checks the split between the two variants: a plain bomb
    /// dies by a damage source, while an elite one stays active and stunned.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void BloodBombLeapsAtThePlayerAndBlowsItselfUpUnlessElite(bool elite)
    {
        Fresh.Start();
        EnemyBehaviour bomb = Spawn(typeof(BloodBomb), 11, new Vector3(0, 0, 8), elite);
        Engine.Run(4f);
        // Both events are sent together, as the leap clip would send them, after 4 s have let the
        // bomb approach.
        Clip(bomb, "SetDistanceEvent,JumpEvent");
        Engine.Run(1f);
        Assert.Contains(Seen, e => e is OnDamageSourcePlayerCollide);
        // Only the non-elite bomb's death must carry a damage source; the elite one must record no
        // such death.
        Assert.Equal(!elite, Seen.Any(e => e is OnEnemyDeath d && d.Enemy == bomb && d.DamageSource != null));
        Assert.Equal(elite, bomb.gameObject.activeSelf && bomb.GetAlteredStates().IsStunned);
        Assert.Empty(Engine.Exceptions);
    }


    /// <summary>An elite's first attack: its shots, how many of them are deflectable, and its lasers' damage.</summary>
    [Theory]
    [InlineData(typeof(Blob), 10, "ShootEvent", "8 6 0")] // a random half circle deflectable
    [InlineData(typeof(Fred), 23, "ShootEvent", "5 2 0")] // its elite fan, one half deflectable
    [InlineData(typeof(Wavecoil), 33, "", "10 5 0")]
    [InlineData(typeof(Dreggbird), 24, "ShootEvent", "8 4 0")] // one fire point's burst deflectable
    [InlineData(typeof(Ermit), 20, "ShootEvent", "5 0 0")] // each arc rolls its own
    [InlineData(typeof(Aidbot), 35, "ShootEvent", "1 0 0")]
    [InlineData(typeof(Grage), 22, "ShootEvent", "1 0 0")]
    [InlineData(typeof(Volt), 30, "ShootEvent", "2 0 15")] // two special shots joined by a laser
    [InlineData(typeof(Wraith), 1, "ShootEvent", "2 2 0")] // two big spikes
    [InlineData(typeof(Goreslug), 13, "ShootEvent", "15 15 0")] // two side lines more
    [InlineData(typeof(Lamprea), 15, "", "0 0 5")] // its drain hurts
    [InlineData(typeof(WattTF), 32, "ShootLaserEvent", "0 0 20", 12f)] // its laser, once charged
    public void ElitesDifferWhereTheirCodeSays(Type kind, int id, string clip, string expected, float clipAt = 2f)
    {
        // Every enemy here is spawned as an elite; clipAt is the wait before the attack events, 12
        // s for the charging laser case.
        Fresh.Start();
        EnemyBehaviour enemy = Spawn(kind, id, new Vector3(0, 0, 8), true);
        Engine.Run(clipAt);
        Clip(enemy, clip);
        HashSet<DamageSource> seen = new HashSet<DamageSource>();
        // The loop samples live enemy damage sources and lasers in each of 60 frames. The set
        // keeps each object once, so a projectile alive across many frames counts once.
        for (int i = 0; i < 60; i++, Engine.Frame())
            seen.UnionWith(UnityEngine.Object.FindObjectsOfType<DamageSource>().Where(d => d.GetSource() == Source.Enemy || d is LaserBehaviour));
        IEnumerable<ProjectileBehaviour> shots = seen.OfType<ProjectileBehaviour>();
        // The expected string is shot count, deflectable shot count and summed laser damage. For
        // example, "2 0 15" means two projectiles, none deflectable, and lasers totalling 15.
        Assert.Equal(expected, $"{shots.Count()} {shots.Count(p => p.IsDeflectable())} {seen.OfType<LaserBehaviour>().Sum(l => l.GetDamage())}");
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>A lamprea that drains the player for its whole time bursts and dies, and grows no health after.</summary>
    [Fact]
    public void LampreaDrainingItsWholeTimeDiesAndStaysDead()
    {
        Fresh.Start();
        // The lamprea starts 4 units from the player, which the loop then holds at 3.
        EnemyBehaviour lamprea = Spawn(typeof(Lamprea), 15, new Vector3(0, 0, 4));
        // Runs up to 600 frames, stopping early once the lamprea deactivates. Each frame the
        // player is set back to exactly 3 units from the lamprea, along its current direction.
        for (int i = 0; i < 600 && lamprea.gameObject.activeSelf; i++, Engine.Frame())
            player.transform.position = lamprea.transform.position + (player.transform.position - lamprea.transform.position).normalized * 3f; // the player keeps in its reach
        // A null damage source marks a death that no hit caused.
        Assert.Contains(Seen, e => e is OnEnemyDeath d && d.Enemy == lamprea && d.DamageSource == null);
        Assert.Equal(0f, lamprea.GetCurrentHealth());
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>An elite DefleKT shields a neighbour for its time; the shield sends a player's shot back.</summary>
    [Fact]
    public void EliteDefleKTShieldsANeighbourWhoseShieldReflectsShots()
    {
        Fresh.Start();
        // The cell and the DefleKT stand 2 units apart, both 8 ahead of the player.
        EnemyBehaviour cell = Spawn(typeof(Cell), 0, new Vector3(1, 0, 8));
        Spawn(typeof(DefleKT), 34, new Vector3(-1, 0, 8), true);
        // Turns on the cell's shield permission. Wire hands back the states object, so it is kept
        // for the checks that follow.
        EnemyAlteredStates states = Engine.Wire(cell.GetAlteredStates(), "allowShield", true);
        // The shield collider is moved to the Deflectors layer and grown to a 3-unit cube so
        // Shot's projectile, fired from 2 units to the side, passes through it. It starts inactive
        // so that only the shield logic can show it.
        BoxCollider shield = (BoxCollider)Field(states, "shield");
        shield.gameObject.layer = LayerMask.NameToLayer("Deflectors");
        shield.size = 3 * Vector3.one;
        shield.gameObject.SetActive(false);
        // Waits at most 700 frames for the DefleKT to shield the cell.
        for (int i = 0; i < 700 && !states.IsShielded; i++) Engine.Frame();
        Engine.Run(3.4f);
        float health = cell.GetCurrentHealth();
        // The shot travels along -x, so a reflected shot must come back along +x, Vector3.right,
        // owned by the enemy, and leave the cell's health unchanged.
        Shot(cell, 10);
        Assert.Equal(health, cell.GetCurrentHealth());
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<ProjectileBehaviour>(), p => p.GetSource() == Source.Enemy && p.GetDirection() == Vector3.right);
        Engine.Run(0.4f);
        // The shield has then been up for 3.8 s of run time plus the shot's 0.3 s; by now both the
        // state flag and the collider must be off.
        Assert.False(states.IsShielded || shield.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AlteredStatesActForTheirTimeThenWearOff()
    {
        Fresh.Start();
        // A plain cell, given 1.2 s to settle, is the subject.
        EnemyBehaviour enemy = Spawn(typeof(Cell), 0, new Vector3(0, 0, 8));
        Engine.Run(1.2f);
        EnemyAlteredStates states = enemy.GetAlteredStates();
        float speed = enemy.GetCurrentSpeed();
        Vector3 at = enemy.GetPosition();
        // A duration of -1 is passed to each Apply call; the assertions 1 and 3.5 s later check
        // both the states being active and their ending.
        states.ApplyStun(-1);
        states.ApplyRoot(-1);
        states.ApplyElectrify(-1);
        states.ApplyPurify(-1);
        states.ApplyKnockback(Vector3.right);
        Engine.Run(1f);

        Assert.True(states.IsStunned && states.IsRooted && !enemy.CanMove() && states.IsElectrified && states.IsPurified);
        // The knockback must have moved the cell about half a unit along +x within that second;
        // precision 1 allows rounding error.
        Assert.Equal(0.5f, enemy.GetPosition().x - at.x, 1);
        // Under these states the speed must be 0.7 of the speed measured before, for example 3.5
        // from 5.
        Assert.Equal(speed * 0.7f, enemy.GetCurrentSpeed(), 3);
        // Health must end between 27 and 29 after a second under these states.
        Assert.InRange(enemy.GetCurrentHealth(), 27, 29);
        // At 3.5 s after applying, all four states must be over, and movement and speed restored.
        Engine.Run(2.5f);
        Assert.False(states.IsStunned || states.IsRooted || states.IsElectrified || states.IsPurified);
        Assert.True(enemy.CanMove());
        Assert.Equal(speed, enemy.GetCurrentSpeed(), 3);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// Builds one boss room per row with a single first-phase attack and an optional second one. It
    /// then starts the fight through the cutscene trigger, checks the boss health bar and phase,
    /// and kills the boss. The room's reward or run end is the last check.
    /// </summary>
    [Theory]
    [InlineData(typeof(Bastion), typeof(BastionBossRoomController), "bSnakes", "ShootRingsEvent,ShootSnakesEvent", "")]
    [InlineData(typeof(McQueen), typeof(BossRoomController), "qSpinning", "StartSpinEvent", "qComboSlash")]
    [InlineData(typeof(CrystalShell), typeof(FinalBossRoomController), "cRings", "", "cSpin")]
    [InlineData(typeof(HornedGiant), typeof(BossRoomController), "hArmSmash", "LeftArmSmashEvent,EndAttackEvent", "hRing")]
    [InlineData(typeof(ToxicTentacles), typeof(TentaclesBossRoomController), "kSpiralTentacles", "", "kBulletWave")]
    [InlineData(typeof(Macarena), typeof(BossRoomController), "mBigBullet", "BigBulletShootEvent", "mQuickSpin")]
    public void BossRoomStartsTheFightRunsThePhasesAndPaysOnDeath(Type kind, Type roomType, string first, string clip, string second)
    {
        Fresh.Start();
        Boss boss = BossRoom(kind, roomType, first, second);
        // Puts the player on the cutscene trigger, which BossRoom placed at (0, 1, 4).
        player.transform.position = new Vector3(0, 1, 4);
        Engine.Run(1.5f);
        Assert.Contains(Seen, e => e is OnBossBattleStarted b && b.Boss == boss.GetEnemyType());
        player.GetComponent<PlayerBehaviour>().SetCanReceiveDamage(false); // the cutscene's end re-arms it; this bare player can't take hits
        Engine.Run(2f);
        // An empty clip string sends no events; those bosses must produce an enemy damage source
        // from their attack alone.
        Clip(boss, clip);
        Engine.Run(0.5f);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<DamageSource>(), d => d.GetSource() == Source.Enemy);

        // The boss bar is read from the HUD's private field, so this depends on that field name.
        MoreMountains.Tools.MMProgressBar bar = (MoreMountains.Tools.MMProgressBar)Field(RunManager.Instance.GetUIManager().GetHudUI(), "bossHealthBar");
        // Taking 60% of the maximum health should leave the bar at 0.4.
        Shot(boss, boss.GetMaxHealth() * 0.6f);
        Assert.Equal(boss.GetCurrentHealth() / boss.GetMaxHealth(), bar.BarProgress, 3);
        Engine.Run(12f);
        // The second phase is expected only when a second attack was given; Bastion's empty name
        // yields an empty list.
        Assert.Equal(second != "", boss.IsInSecondPhase());
        // Calls EndSpawn on the boss components directly before the killing shot.
        boss.SendMessage("EndSpawn");
        Shot(boss, 100000);
        Assert.Contains(Seen, e => e is OnEnemyDeath d && d.Enemy == boss);
        Assert.Contains(Seen, e => e is OnWavesFinished);
        Engine.Run(1f);
        // Only the final boss room is expected to complete the run. Every other room instead
        // leaves a reward orb.
        bool final = roomType == typeof(FinalBossRoomController);
        Assert.Equal(!final, UnityEngine.Object.FindObjectsOfType<RewardOrb>().Any());
        Assert.Equal(final, Seen.Any(e => e is OnRunCompleted));
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// A player's projectile flies into the enemy's hitbox. Macarena is hurt only by its own orbit bullets (a fixed
    /// amount each) once the player turned them, so those are sent at it until the damage is dealt or no longer lands.
    /// </summary>
    private static void Shot(EnemyBehaviour enemy, float damage)
    {
        // goal is the health to reach, floored at 0. For example, 100 health and 60 damage gives a
        // goal of 40.
        float goal = Math.Max(0, enemy.GetCurrentHealth() - damage), before;
        do
        {
            before = enemy.GetCurrentHealth();
            // Macarena gets a pooled orbit bullet, looked up by its private id field; every other
            // enemy gets a new player bullet.
            ProjectileBehaviour shot = (ProjectileBehaviour)(enemy is Macarena ? RunManager.Instance.GetPoolManager().GetDamageSource((int)Field(enemy, "bulletBigOrbitId"))
                : UnityEngine.Object.Instantiate(Bullet(Source.Player)).GetComponent<ProjectileBehaviour>());
            shot.gameObject.SetActive(true);
            // The source is forced to Player, because the pooled Macarena bullet belongs to the
            // enemy.
            shot.ChangeSource(Source.Player);
            // The shot starts 2 units on +x of the hitbox and is sent along -x, with the requested
            // damage as its last argument.
            shot.Shoot(enemy.GetHitBox().transform.position + new Vector3(2, 0, 0), new Vector3(-1, 0, 0), 20, damage);
            // Every shot waits 0.3 s to land before health is read.
            Engine.Run(0.3f);
        }
        while (enemy is Macarena && enemy.GetCurrentHealth() > goal && enemy.GetCurrentHealth() < before);
    }

    /// <summary>
    /// A boss room prefab holding its boss (one attack a phase), created and entered as the world manager does.
    /// </summary>
    private static Boss BossRoom(Type kind, Type roomType, string first, string second)
    {
        WorldManager world = RunScene();
        // Gives the player a body on the Player layer, which the cutscene trigger can meet.
        player.AddComponent<CapsuleCollider>();
        player.layer = LayerMask.NameToLayer("Player");
        GameObject room = Engine.Prefab(roomType.Name, typeof(RectTransform), roomType);
        RoomController controller = room.GetComponent<RoomController>();
        // The boss id is the EnemyType value named like the class, and the boss prefab sits inside
        // the room.
        GameObject prefab = Prefab(kind, (int)Enum.Parse<EnemyType>(kind.Name), room);
        prefab.transform.position = new Vector3(0, 1, 10);
        // The boss starts inactive inside the room, and BossRoom later returns it with a search
        // that includes inactive children.
        prefab.SetActive(false);
        Boss boss = (Boss)prefab.GetComponent(kind);
        // The boss gets its own hitbox as its only one, then a list of BossAttack entries for each
        // phase.
        Engine.Wire(boss, "hitboxes", new List<Collider> { boss.GetHitBox() });
        Engine.Wire(boss, "firstPhaseAttacks", Attacks(first));
        Engine.Wire(boss, "secondPhaseAttacks", Attacks(second));
        Engine.Wire(controller, "boss", boss);
        // A 1 s spawn keeps the fight start inside the tests' 1.5 s wait.
        Engine.Wire(controller, "bossSpawnDuration", 1f);
        GameObject trigger = Child(room, "CutsceneTrigger", typeof(BoxCollider), typeof(CutsceneTrigger));
        trigger.transform.position = new Vector3(0, 1, 4);
        trigger.GetComponent<BoxCollider>().isTrigger = true;
        // The trigger and exit pod start inactive, as parts the room controller holds rather than
        // live objects.
        trigger.SetActive(false);
        Engine.Wire(controller, "cutsceneTrigger", trigger.GetComponent<Collider>());
        GameObject pod = Child(room, "ExitPod");
        pod.SetActive(false);
        Engine.Wire(controller, "exitPod", pod);
        // Fills every serialized field still empty before the room is copied, so the copy carries
        // them.
        Parts(room);
        // Enters a copy of the room template, not the template itself; the copy is cleared first
        // and then entered with no reward item.
        controller = UnityEngine.Object.Instantiate(room).GetComponent<RoomController>();
        controller.Clear();
        world.TeleportToRoom(controller, RewardItemType.NoItem, true);
        Engine.Frame();
        // Passing true finds the boss even while it is still inactive.
        return controller.GetComponentInChildren<Boss>(true);
    }

    /// <summary>
    /// Builds a List of the boss's non-public nested BossAttack type from comma-separated
    /// BossAttacks names, each lasting 1 s. An empty string yields an empty list.
    /// </summary>
    private static System.Collections.IList Attacks(string names)
    {
        // Reflection is used because both nested types are non-public; a renamed type or field
        // makes this throw.
        Type attack = typeof(Boss).GetNestedType("BossAttack", BindingFlags.NonPublic);
        System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(attack));
        foreach (string name in names.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            object a = Activator.CreateInstance(attack);
            attack.GetField("attack").SetValue(a, Enum.Parse(typeof(Boss).GetNestedType("BossAttacks", BindingFlags.NonPublic), name));
            attack.GetField("duration").SetValue(a, 1f);
            list.Add(a);
        }
        return list;
    }

    /// <summary>An ordinary enemy built as its prefab would be, pooled, placed by a combat room's spawn point and counted in its wave.</summary>
    private static EnemyBehaviour Spawn(Type kind, int id, Vector3 at, bool elite = false)
    {
        // The first Spawn in a test builds the Run scene; later calls reuse its WorldManager.
        WorldManager world = WorldManager.Instance ? WorldManager.Instance : RunScene();
        EnemyBehaviour enemy = (EnemyBehaviour)UnityEngine.Object.Instantiate(Prefab(kind, id), world.GetEnemyRoot()).GetComponent(kind);
        // The new enemy is disabled and given a frame before its spawn point brings it in, as a
        // pooled enemy would be.
        enemy.DisableEntity();
        Engine.Frame();
        GameObject spawn = new GameObject("Spawn", typeof(EnemySpawn));
        spawn.transform.SetParent(world.GetWorldRoot());
        spawn.transform.position = at;
        // The elite form must be applied before CreateEnemy so that the enemy spawns as an elite.
        if (elite) enemy.TransformToElite();
        spawn.GetComponent<EnemySpawn>().CreateEnemy(enemy);
        // Registers the enemy with the wave manager, so its death counts toward the wave.
        world.GetWaveManager().AddEnemy(enemy);
        return enemy;
    }

    /// <summary>
    /// The Run scene as this job needs it, registered and loaded: boot objects, the run's managers and hud, the world
    /// with its wave manager and enemy root, and a minimal player at the origin. The RunManager's own
    /// Start (world loading, character creation) is left off: the test places the player and the room itself.
    /// </summary>
    private static WorldManager RunScene()
    {
        // The registered builder runs when LoadFirstScene loads the Run scene, not at this call.
        Engine.RegisterScene((int)Scene.Run, () =>
        {
            Boot.BootObjects();
            new GameObject("Camera", typeof(Camera)).tag = "MainCamera";
            GameObject run = new GameObject("RunManager", typeof(RectTransform));
            // The RunManager object stays inactive, with its component disabled, while its fields
            // are wired. Only then is it activated, with the component still disabled.
            run.SetActive(false);
            RunManager runManager = run.AddComponent<RunManager>();
            runManager.enabled = false;
            Engine.Wire(runManager, "pet", Child(run, "Pet", typeof(Animator)));
            Engine.Wire(runManager, "levelCamera", Parts(Child(run, "LevelCamera", typeof(LevelCamera))).GetComponent<LevelCamera>());
            Engine.Wire(runManager, "rewardsLib", Resources.Load<RewardsLibrary>("RewardsLibrary"));
            GameObject ui = Child(run, "UIManager", typeof(UIManager));
            foreach (Type t in new[] { typeof(HudUIController), typeof(DeathUIController), typeof(PopUpsUIController) })
            {
                GameObject canvas = Child(ui, t.Name, typeof(CanvasGroup), t);
                Engine.Wire(ui.GetComponent<UIManager>(), t == typeof(HudUIController) ? "hudCanvasGroup" : t == typeof(DeathUIController) ? "deathCanvasGroup" : "popUpsCanvasGroup", canvas.GetComponent<CanvasGroup>());
                // The HUD is given the Eradicator's character data as its only entry.
                if (t == typeof(HudUIController)) Engine.Wire(canvas.GetComponent(t), "characterDataList", new List<CharacterData> { AppController.Instance.GetCharacterData(CharacterType.Eradicator) });
                Parts(canvas);
            }
            Parts(ui);
            foreach (Type t in new[] { typeof(PoolManager), typeof(EffectManager), typeof(ParticleManager) })
                Parts(Child(run, t.Name, t));
            ((UnityEngine.Rendering.Universal.ForwardRendererData)Field(run.GetComponentInChildren<EffectManager>(true), "rendererData")).rendererFeatures
                .AddRange(Enumerable.Range(0, 13).Select(_ => ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.ScriptableRendererFeature>()));
            run.SetActive(true);

            // The player is built inactive, wired, placed at the origin and then activated. It
            // cannot take damage, so tests that expect hits must turn damage back on.
            player = new GameObject("Player", typeof(RectTransform), typeof(Rigidbody));
            player.SetActive(false);
            PlayerBehaviour hero = player.AddComponent<PlayerBehaviour>();
            hero.enabled = false;
            Engine.Wire(hero, "mesh", Child(player, "Mesh"));
            Engine.Wire(hero, "hitBox", Child(player, "HitBox", typeof(SphereCollider)).GetComponent<Collider>());
            Engine.Wire(hero, "particlesRoot", Child(player, "Particles").transform);
            Engine.Wire(hero, "particles", new PlayerParticles { orbPickUp = Child(player, "PickUp", typeof(ParticleSystem)).GetComponent<ParticleSystem>() });
            // The hitbox goes on the Player Combat layer, the layer enemy damage sources are
            // tested against.
            hero.GetHitBox().gameObject.layer = LayerMask.NameToLayer("Player Combat");
            player.transform.position = Vector3.zero;
            player.SetActive(true);
            hero.SetCanReceiveDamage(false);
            runManager.SetEnemyTarget(player);
            Engine.Wire(runManager, "activePlayer", hero);

            GameObject world = new GameObject("WorldManager", typeof(RectTransform));
            world.SetActive(false);
            WorldManager worldManager = world.AddComponent<WorldManager>();
            Engine.Wire(worldManager, "worldRoot", Child(world, "World").transform);
            Engine.Wire(worldManager, "enemyRoot", Child(world, "Enemies").transform);
            Engine.Wire(worldManager, "activeRoom", Parts(Child(world, "Room", typeof(CombatRoomController))).GetComponent<RoomController>());
            Engine.Wire(worldManager, "waveManager", Child(world, "WaveManager", typeof(WaveManager)).GetComponent<WaveManager>());
            world.SetActive(true);
        });
        Engine.LoadFirstScene((int)Scene.Run);
        Engine.Frame();
        // The world's two songs, as the world scene's load starts them.
        AppController.Instance.GetSoundtrackManager().PlaySong("W1_Ambience", 0f, 1);
        AppController.Instance.GetSoundtrackManager().PlaySong("W1_Combat", 0f, 0);
        // Clearing here, after the load, drops events from the scene build. Each event type is
        // then subscribed through the generic Listen, once per scene build.
        Seen.Clear();
        foreach (Type t in new[] { typeof(OnDamageSourcePlayerCollide), typeof(OnEnemyHit), typeof(OnEnemyDeath), typeof(OnBossBattleStarted), typeof(OnWavesFinished), typeof(OnRunCompleted) })
            typeof(EnemyTests).GetMethod(nameof(Listen), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(t).Invoke(null, new object[] { AppController.Instance.GetEventManager() });
        return WorldManager.Instance;
    }

    /// <summary>An enemy prefab: its body, animated mesh with its animation events, hitbox, hud and pooled bullet.</summary>
    private static GameObject Prefab(Type kind, int id, GameObject parent = null)
    {
        // Every enemy prefab gets this same set of components, whatever its kind.
        GameObject prefab = Engine.Prefab(kind.Name, typeof(RectTransform), typeof(Rigidbody), typeof(NavMeshAgent), kind, typeof(EnemyAlteredStates), typeof(EnemyVisualEffects), typeof(AudioEntity));
        if (parent != null) prefab.transform.SetParent(parent.transform);
        EnemyBehaviour enemy = (EnemyBehaviour)prefab.GetComponent(kind);
        Engine.Wire(enemy, "id", id);
        // The enemy type is the numeric id cast to EnemyType, so each id must match its enum
        // value.
        Engine.Wire(enemy, "enemyType", (EnemyType)id);
        Engine.Wire(enemy, "damageSource", Bullet(Source.Enemy));
        // The pool count is 15 instances.
        Engine.Wire(enemy, "numInstances", 15);
        // Looks up a type named after the class plus "AnimationEvents" in the enemy's assembly.
        // When none exists, the mesh gets Animator again, and no owner is wired.
        GameObject mesh = Child(prefab, "Mesh", typeof(Animator), kind.Assembly.GetType(kind.Name + "AnimationEvents") ?? typeof(Animator));
        // Animator is not a MonoBehaviour, so only an animation events component matches here.
        if (mesh.GetComponents<MonoBehaviour>().FirstOrDefault() is MonoBehaviour events) Engine.Wire(events, "owner", enemy);
        Engine.Wire(enemy, "mesh", mesh);
        Engine.Wire(enemy, "rotationRoot", mesh.transform);
        Engine.Wire(enemy, "hitBox", Child(prefab, "HitBox", typeof(BoxCollider)).GetComponent<Collider>());
        enemy.GetHitBox().gameObject.layer = LayerMask.NameToLayer("Enemy Combat");
        GameObject hud = Child(prefab, "Hud", typeof(EnemyHud), typeof(Billboard));
        Engine.Wire(hud.GetComponent<EnemyHud>(), "billboard", hud.GetComponent<Billboard>());
        // The HUD keeps three damage numbers, built from a minimal damage number prefab.
        Engine.Wire(hud.GetComponent<EnemyHud>(), "numberDamageNums", 3);
        Engine.Wire(hud.GetComponent<EnemyHud>(), "damageNumPrefab", Parts(Engine.Prefab("DamageNumber", typeof(RectTransform), typeof(Rigidbody), typeof(Animator), typeof(DamageNumber))));
        Engine.Wire(enemy, "enemyHud", Parts(hud).GetComponent<EnemyHud>());
        // Fills the enemy's remaining serialized fields after the named ones, so these named
        // wirings are kept.
        Parts(prefab);
        // The Wraith shoots without a speed of its own: its spike and bullets travel by their additional movement.
        if (kind == typeof(Wraith))
            foreach (string ds in new[] { "damageSource", "spikeBigDS" })
                Engine.Wire(Engine.Wire(((GameObject)Field(enemy, ds)).AddComponent<ProjectileAdditionalMovement>(), "axis", Vector3.forward), "intensityCurve", new AnimationCurve(new Keyframe(0, 1)));
        return prefab;
    }

    /// <summary>The events of a clip (comma separated), sent as the animator would.</summary>
    private static void Clip(EnemyBehaviour enemy, string events)
    {
        // Sends each name as a message to the mesh, where the animation events component receives
        // it. RemoveEmptyEntries makes "" send nothing.
        foreach (string e in events.Split(',', StringSplitOptions.RemoveEmptyEntries)) enemy.GetMesh().SendMessage(e);
    }

    /// <summary>
    /// Records every event of type T into Seen; RunScene calls it once for each event type.
    /// </summary>
    private static void Listen<T>(IEventBus bus) where T : Dorradex.Managers.Event => bus.Subscribe<T>(e => Seen.Add(e));

    /// <summary>An enemy's or the player's projectile, as the prefabs hold them.</summary>
    private static GameObject Bullet(Source source)
    {
        // Builds a trigger sphere on the Damage Source layer that starts deflectable and has a 3 s
        // lifetime.
        GameObject bullet = Engine.Prefab("Bullet", typeof(RectTransform), typeof(SphereCollider), typeof(Rigidbody), typeof(ProjectileBehaviour));
        bullet.layer = LayerMask.NameToLayer("Damage Source");
        bullet.GetComponent<Collider>().isTrigger = true;
        Engine.Wire(bullet.GetComponent<ProjectileBehaviour>(), "initialSource", source);
        Engine.Wire(bullet.GetComponent<ProjectileBehaviour>(), "initialDeflectable", true);
        Engine.Wire(bullet.GetComponent<ProjectileBehaviour>(), "lifeTime", 3f);
        return Parts(bullet);
    }

    /// <summary>
    /// Covers public and non-public instance fields.
    /// </summary>
    private const BindingFlags All = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    /// <summary>
    /// Reads a field through the runtime type, so a private field declared only on a base class
    /// would not be found.
    /// </summary>
    private static object Field(object target, string name) => target.GetType().GetField(name, All).GetValue(target);

    /// <summary>An enemy scene's parts for the serialized fields still empty: its bullets, lasers, spawned enemies, particles, transforms, art and assets.</summary>
    private static GameObject Parts(GameObject go, int depth = 2)
    {
        // Walks each MonoBehaviour's class chain up to MonoBehaviour. DeclaredOnly reaches the
        // private fields of every base class once each.
        foreach (MonoBehaviour c in go.GetComponents<MonoBehaviour>())
            for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(All | BindingFlags.DeclaredOnly))
                {
                    // A field is skipped unless it is serialized (public or [SerializeField]) and
                    // empty. Empty means null, a destroyed Unity object, or an empty
                    // List<Transform>.
                    if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(c) is object v && !(v is UnityEngine.Object o && o == null) && !(v is List<Transform> { Count: 0 })) continue;
                    // Collider and Renderer are abstract, so BoxCollider and MeshRenderer are used
                    // in their place.
                    Type ft = f.FieldType == typeof(Collider) ? typeof(BoxCollider) : f.FieldType == typeof(Renderer) ? typeof(MeshRenderer) : f.FieldType;
                    string n = f.Name;
                    // GameObject fields are chosen by name. Named prefabs get their enemy; laser
                    // or "suck" fields on enemies get a laser. Particle and effect names get a
                    // ParticleSystem child. Names with "DS" or "Prefab" get an enemy bullet, and
                    // all others get an empty child.
                    object value = ft == typeof(GameObject) ? n switch
                        {
                            "cellPrefab" => Prefab(typeof(Cell), 0),
                            "shootingWallPrefab" => Prefab(typeof(ShootingWall), 41),
                            "shootTentaclePrefab" => Prefab(typeof(ShootingTentacle), 102),
                            _ when c is EnemyBehaviour && (n.Contains("aser") || n.StartsWith("suck")) => Parts(Engine.Prefab(n, typeof(RectTransform), typeof(LineRenderer), typeof(LaserBehaviour))),
                            _ when n.Contains("PS") || n.Contains("Ps") || n.Contains("FX") || n.StartsWith("moleSpawn") || c is LaserBehaviour
                                => Parts(Child(go, n, n == "dnaSamplesPS" ? new[] { typeof(ParticleSystem), typeof(ParticlesDNA) } : new[] { typeof(ParticleSystem) }), 1),
                            _ => n.Contains("DS") || n.Contains("Prefab") ? Bullet(Source.Enemy) : Child(go, n)
                        }
                        : ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0)
                        : ft == typeof(List<Transform>) ? Enumerable.Range(0, 4).Select(i => Child(go, n + i).transform).ToList()
                        : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(ft)
                        : typeof(Transform).IsAssignableFrom(ft) ? Parts(Child(go, n, (c is Grage || c is ToxicTentacles) && n.Contains("irePoint") ? new[] { typeof(CurveRotation) } : Type.EmptyTypes), 1).transform
                        : ft == typeof(AnimationCurve) ? new AnimationCurve()
                        : typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract ? (depth > 1 || ft == typeof(AudioEntity) ? Parts(Child(go, n, ft), depth - 1) : Child(go, n, ft)).GetComponent(ft)
                        : typeof(ScriptableObject).IsAssignableFrom(ft) ? ScriptableObject.CreateInstance(ft)
                        : typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(ft) : null;
                    // A field whose type fits no case is left as it was.
                    if (value != null) f.SetValue(c, value);
                }
        return go;
    }
}
