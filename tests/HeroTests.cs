/*
 * Plays each hero through its input actions in a booted run with an arena. A dummy bot stands on a
 * floor the mouse can hit. Play boots the app, picks the character, subscribes the recorders and
 * loads the Run scene into the arena. Each test then presses input actions, sends the hero's
 * animation events by hand and advances the clock. The checks read positions, states, health and
 * the recorded events. Seen, Hits and the dummy are static, and each test resets them through
 * Play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dorradex.Managers;
using Localization;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.Universal;
using Xunit;
using Event = Dorradex.Managers.Event;
using static Scenes;
using Object = UnityEngine.Object;

public class HeroTests
{
    private static readonly List<Event> Seen = new List<Event>();
    /// <summary>
    /// Holds the damage of each OnEnemyHit, in order, so a test can compare the exact sequence of
    /// blows.
    /// </summary>
    private static readonly List<float> Hits = new List<float>();
    /// <summary>
    /// Set by ArenaScene to the spawned dummy bot; Shoot fires from it.
    /// </summary>
    private static DummyBot dummy;

    [Theory]
    [InlineData(CharacterType.Eradicator, 8f)]
    [InlineData(CharacterType.Gunslinger, 8f)]
    public void EachHeroMovesWithMovementAndTurnsToTheAim(CharacterType type, float speed)
    {
        Fresh.Start();
        PlayerBehaviour hero = Play(type);

        Engine.Input.Set("Game/Movement", -1f, 0f);
        Engine.Run(0.5f);
        Engine.Input.Set("Game/Movement", 0f, 0f);
        Engine.Run(0.1f);
        // Half a second at speed 8 moving left ends at x = -4 (-8 × 0.5). Precision 1 allows for
        // frame steps, and the extra 0.1 s covers stopping.
        Assert.Equal(-speed * 0.5f, hero.GetPosition().x, 1);
        Assert.Equal(0f, hero.GetPosition().z, 3);

        Aim(hero.GetPosition() + new Vector3(0f, 0f, -6f));
        Engine.Frame();
        Press("Game/Deflect");
        // After aiming 6 units behind and pressing deflect, the hero must face straight back;
        // Round trims float noise to two decimals.
        Assert.Equal(Vector3.back, Round(hero.GetRotationRoot().forward));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void EradicatorThrowsTheBoomerangThatHitsFloatsAndComesBack()
    {
        Fresh.Start();
        Eradicator hero = (Eradicator)Play(CharacterType.Eradicator);

        Attack(hero);
        BoomerangBehaviour boomerang = hero.GetBoomerangs().Single(b => b.gameObject.activeSelf);
        Assert.Equal(BoomerangState.Going, boomerang.GetState());
        // The throw must face the dummy, which Play aimed at.
        Assert.Equal(Vector3.forward, Round(hero.GetRotationRoot().forward));
        Engine.Run(0.3f);
        Assert.Equal(BoomerangState.Floating, boomerang.GetState());
        Aim(new Vector3(6f, 0f, 0f));
        Engine.Frame();
        Press("Game/Attack");
        // Recalling while aiming to the side must not turn the hero.
        Assert.Equal(Vector3.forward, Round(hero.GetRotationRoot().forward));
        // Waits at most 60 frames for the boomerang to come back and deactivate.
        for (int i = 0; i < 60 && boomerang.gameObject.activeSelf; i++) Engine.Frame();

        Assert.False(boomerang.gameObject.activeSelf);
        // Exactly two 10-damage hits must be recorded, leaving the dummy at 30.
        Assert.Equal(new[] { 10f, 10f }, Hits);
        Assert.Equal(30f, dummy.GetCurrentHealth());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SlasherStrikesItsThreeHitComboThenThrowsAndRecallsTheAlphaSword()
    {
        Fresh.Start();
        // The dummy stands at z = 2 here, in reach of the melee combo.
        Slasher hero = (Slasher)Play(CharacterType.Slasher, 2f);

        for (int i = 0; i < 3; i++)
        {
            Attack(hero);
            Engine.Run(0.15f);
        }
        // The three swings, 0.15 s apart, deal 14, 14 and 21.
        Assert.Equal(new[] { 14f, 14f, 21f }, Hits);

        Aim(new Vector3(-6f, 0f, 0f));
        // Holding attack for 2 s and releasing throws the sword toward the aim at x = -6.
        Engine.Input.Press("Game/Attack");
        Engine.Run(2f);
        Engine.Input.Release("Game/Attack");
        Engine.Frame();
        Assert.Equal(SwordState.Going, hero.GetSword().GetState());
        Engine.Run(0.6f);
        Assert.Equal(SwordState.Fixed, hero.GetSword().GetState());
        // The sword ends fixed at x = -9, past the aimed point.
        Assert.Equal(-9f, MathF.Round(hero.GetSword().GetPosition().x));
        Press("Game/Attack");
        Assert.Equal(SwordState.Coming, hero.GetSword().GetState());
        Engine.Run(0.6f);

        Assert.Equal(SwordState.Idle, hero.GetSword().GetState());
        Assert.False(hero.GetSword().gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void GunslingerShootsWhileAttackIsHeldAndEachShotSpendsEnergy()
    {
        Fresh.Start();
        PlayerBehaviour hero = Play(CharacterType.Gunslinger);

        // Attack is held throughout; each 0.45 s the attack clip's events are sent, giving two
        // shots of 8.
        Engine.Input.Press("Game/Attack");
        for (int i = 0; i < 2; i++)
        {
            Engine.Run(0.45f);
            Anim(hero, "Attack");
            Anim(hero, "EndAttack");
        }
        Engine.Input.Release("Game/Attack");
        Engine.Run(0.5f);

        Assert.Equal(new[] { 8f, 8f }, Hits);
        // The energy marker's z angle must read 342 after the two shots.
        Assert.Equal(342f, hero.transform.Find("energyMarker").localEulerAngles.z, 1);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SparkDeflectSendsAnOrbOutAndAttackRecallsIt()
    {
        Fresh.Start();
        Spark hero = (Spark)Play(CharacterType.Spark);
        Engine.Run(0.5f);

        // One deflect sends an orb out that hits the dummy once for 9 and then waits idle.
        Press("Game/Deflect");
        Anim(hero, "Deflect");
        Engine.Run(0.3f);
        Anim(hero, "EndDeflect");
        Engine.Run(0.5f);
        MagicOrbBehaviour orb = hero.GetActiveMagicOrbs().Single();
        Assert.Equal(MagicOrbState.Idle, orb.GetState());
        Assert.Equal(new[] { 9f }, Hits);

        // The attack recalls the orb, which hits again on its way back. It then joins the two
        // rotating orbs.
        Attack(hero);
        Assert.Equal(MagicOrbState.Coming, orb.GetState());
        Engine.Run(1f);

        Assert.Empty(hero.GetActiveMagicOrbs());
        Assert.Equal(2, hero.GetRotatingMagicOrbs().Count(o => o.gameObject.activeSelf));
        Assert.Equal(new[] { 9f, 9f }, Hits);

        // Two orbs out at once: the first caught grows the ring with every orb shown, and the second still leaves the list.
        dummy.Heal(50f);
        Press("Game/Deflect");
        Anim(hero, "Deflect");
        Engine.Run(0.3f);
        Anim(hero, "EndDeflect");
        Engine.Run(0.5f);
        Assert.Equal(2, hero.GetActiveMagicOrbs().Count);
        Attack(hero);
        Engine.Run(1f);
        Assert.Empty(hero.GetActiveMagicOrbs());
        Assert.Empty(Engine.Exceptions);
    }

    [Theory]
    [InlineData(CharacterType.Eradicator)]
    [InlineData(CharacterType.Slasher)]
    public void DashSpendsAChargeAndMovesTheHeroTheChargesComeBackAfterTheRegenTime(CharacterType type)
    {
        Fresh.Start();
        PlayerBehaviour hero = Play(type);
        // Aims 30 units ahead, so every dash goes along +z.
        Aim(new Vector3(0f, 0f, 30f));
        Engine.Frame();

        float[] z = new float[4];
        for (int i = 0; i < 4; i++)
        {
            // The fourth dash waits 1.5 s more, the regen time the test names.
            if (i == 3) Engine.Run(1.5f);
            Press("Game/Dash");
            Engine.Run(0.3f);
            z[i] = hero.GetPosition().z;
        }

        // Each dash moves 5 units. The third has no charge left, so z stays at 10 and only three
        // OnPlayerDash events are recorded. After the wait, the fourth reaches 15.
        Assert.Equal(new[] { 5f, 10f, 10f, 15f }, z.Select(v => MathF.Round(v)));
        Assert.Equal(3, Seen.Count(e => e is OnPlayerDash));
        Assert.Empty(Engine.Exceptions);
    }

    [Theory]
    [InlineData(CharacterType.Eradicator, 3)]
    [InlineData(CharacterType.Slasher, 3)]
    [InlineData(CharacterType.Gunslinger, 2)]
    [InlineData(CharacterType.Spark, 3)]
    public void DeflectInItsWindowParriesTheShotAndParriesChargeTheActive(CharacterType type, int charges)
    {
        Fresh.Start();
        PlayerBehaviour hero = Play(type);
        float health = hero.GetCurrentHealth();

        // This deflect ends before the dummy's shot arrives, so the shot costs 10 health and
        // records one hit.
        Deflect(hero);
        Shoot();
        Engine.Run(1f);
        Assert.Equal(health - 10f, hero.GetCurrentHealth());
        Assert.Single(Seen, e => e is OnPlayerHit);

        Engine.Run(0.5f);
        // A timed deflect leaves health alone; the parried shot turns into a player shot and hits
        // the dummy for 10.
        Parry(hero);
        Assert.Equal(health - 10f, hero.GetCurrentHealth());
        Assert.Contains(Seen, e => e is OnPlayerParry p && p.DamageSource.GetSource() == Source.Player);
        Assert.Contains(10f, Hits);
        Press("Game/Active");
        // One parry is not enough to use the active.
        Assert.DoesNotContain(Seen, e => e is OnPlayerActiveUsed);

        // Brings the parries up to charges. The deflect count is then charges plus the first,
        // missed one; for example, 3 for the Gunslinger.
        for (int i = 1; i < charges; i++)
            Parry(hero);
        Press("Game/Active");
        Assert.Single(Seen, e => e is OnPlayerActiveUsed);
        Assert.Equal(charges + 1, Seen.Count(e => e is OnPlayerDeflect));
        Assert.Empty(Engine.Exceptions);
    }

    [Theory]
    [InlineData(CharacterType.Eradicator)]
    [InlineData(CharacterType.Slasher)]
    public void ShotsTakeHealthAndRumbleTheGamepadNotInGodModeAndAtZeroTheHeroDiesAndTheRunEnds(CharacterType type)
    {
        Fresh.Start();
        PlayerBehaviour hero = Play(type);
        float health = hero.GetMaxHealth();

        // Switches to a gamepad so that rumble can be read from the motor speeds.
        Engine.Input.UseDevice("Gamepad");
        Shoot();
        Engine.Run(0.6f);
        Assert.Equal(Vector2.one, Engine.Input.GamepadMotorSpeeds);
        Engine.Run(0.2f);
        Shoot();
        Engine.Run(0.8f);
        // Two shots 0.8 s apart still cost only 10 and record a single hit.
        Assert.Equal(health - 10f, hero.GetCurrentHealth());
        Assert.Single(Seen, e => e is OnPlayerHit);

        // With dev keys on, G toggles a mode in which the next shot costs nothing; a second G
        // turns it off.
        AppController.Instance.GetDevKeys().SetDevKeys(true);
        Key(KeyCode.G);
        Shoot();
        Engine.Run(1.1f);
        Assert.Equal(health - 10f, hero.GetCurrentHealth());
        Key(KeyCode.G);

        // Keeps shooting, at most 12 times, until health reaches 0.
        for (int i = 0; i < 12 && hero.GetCurrentHealth() > 0f; i++)
        {
            Shoot();
            Engine.Run(1.1f);
        }
        Assert.Equal(0f, hero.GetCurrentHealth());
        Assert.False(hero.CanMove());
        Assert.True(Seen.OfType<OnRunCompleted>().Single().PlayerIsDead);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SlowAndPoisonFromDamageSourcesLastTheirTimeAndPoisonTicksDamage()
    {
        Fresh.Start();
        PlayerBehaviour hero = Play(CharacterType.Eradicator, bulletEffect: Effect.Slow);
        // The baseline is the health after the first bullet, which costs 10 as well as slowing the
        // hero.
        float health = hero.GetCurrentHealth() - 10f;

        Shoot();
        Engine.Run(0.8f);
        // The slow sets speed to 0.7 of 8 = 5.6; it is gone 2 s later.
        Assert.Equal(8f * 0.7f, hero.GetCurrentSpeed(), 3);
        Engine.Run(2f);
        Assert.Equal(8f, hero.GetCurrentSpeed());

        GameObject puddle = DS(typeof(AreaBehaviour), Source.Enemy);
        Engine.Wire(puddle.GetComponent<AreaBehaviour>(), "effectType", EffectType.OnStay);
        Engine.Wire(puddle.GetComponent<AreaBehaviour>(), "initialEffect", Effect.Poison);
        // The puddle is an enemy poison area of radius 2, placed under the hero and applying its
        // effect while the hero stays inside.
        puddle.GetComponent<SphereCollider>().radius = 2f;
        Object.Instantiate(puddle, hero.GetPosition(), Quaternion.identity);
        Engine.Run(4.5f);
        Assert.True(hero.GetAlteredStates().IsPoisoned);
        // After 4.5 s the poison is on but has not yet cost health; one more second costs 5.
        Assert.Equal(health, hero.GetCurrentHealth());
        Engine.Run(1f);
        Assert.Equal(health - 5f, hero.GetCurrentHealth());

        // Walking right for 1 s leaves the puddle and ends the poison; 5 s later no further health
        // is lost.
        Engine.Input.Set("Game/Movement", 1f, 0f);
        Engine.Run(1f);
        Assert.False(hero.GetAlteredStates().IsPoisoned);
        Engine.Run(5f);
        Assert.Equal(health - 5f, hero.GetCurrentHealth());

        // A poison that hits once lasts the default time.
        Engine.Input.Set("Game/Movement", 0f, 0f);
        // A puddle that applies once on entry: the poison is on after 1 s and off 1.5 s later.
        Engine.Wire(puddle.GetComponent<AreaBehaviour>(), "effectType", EffectType.OnTrigger);
        Object.Instantiate(puddle, hero.GetPosition(), Quaternion.identity);
        Engine.Run(1f);
        Assert.True(hero.GetAlteredStates().IsPoisoned);
        Engine.Run(1.5f);
        Assert.False(hero.GetAlteredStates().IsPoisoned);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void WithTheReviveUnlockedTheFirstFatalHitHealsInsteadOfEndingTheRun()
    {
        Fresh.Start();
        // Unlocks 30 revive health before the run.
        PlayerBehaviour hero = Play(CharacterType.Slasher, revive: 30);

        // Shoots, at most 12 times, until the first heal is recorded.
        for (int i = 0; i < 12 && !Seen.Any(e => e is OnPlayerHeal); i++)
        {
            Shoot();
            Engine.Run(1.1f);
        }

        // The revive must leave the hero at exactly 30 health, able to move and with no run end.
        Assert.Equal(30f, hero.GetCurrentHealth());
        Assert.True(Seen.OfType<OnPlayerHeal>().Single().Revive);
        Assert.DoesNotContain(Seen, e => e is OnRunCompleted);
        Assert.True(hero.CanMove());
        Assert.Empty(Engine.Exceptions);
    }

    #region Scene
    /// <summary>
    /// Boots, takes the hero chosen in the hub, loads the Run scene and the arena (a dummy bot stands 6 ahead), plays
    /// the hero's spawn to the clip's EndSpawn event and points the mouse at the dummy.
    /// </summary>
    private static PlayerBehaviour Play(CharacterType type, float enemyZ = 6f, Effect bulletEffect = Effect.None, int revive = 0)
    {
        AppController app = Boot.Build();
        // Completes the tutorial, then adds the revive health, which defaults to 0, before
        // loading.
        app.GetProgressionManager().CompleteTutorial();
        app.GetProgressionManager().GetUnlocks().AddReviveHealth(revive);
        app.characterType = type;
        Seen.Clear();
        Hits.Clear();
        IEventBus bus = app.GetEventManager();
        // Hits records only the damage of each enemy hit. The other recorders keep the whole event
        // in Seen.
        bus.Subscribe<OnEnemyHit>(e => Hits.Add(e.DamageSource.GetDamage()));
        bus.Subscribe<OnPlayerHit>(Seen.Add);
        bus.Subscribe<OnPlayerDeflect>(Seen.Add);
        bus.Subscribe<OnPlayerParry>(Seen.Add);
        bus.Subscribe<OnPlayerActiveUsed>(Seen.Add);
        bus.Subscribe<OnPlayerDash>(Seen.Add);
        bus.Subscribe<OnRunCompleted>(Seen.Add);
        bus.Subscribe<OnPlayerHeal>(Seen.Add);
        // Both builders are registered before the load; the Run scene is set up to lead on to the
        // arena.
        Engine.RegisterScene((int)Scene.Run, () => RunScene(Scene.Arena));
        Engine.RegisterScene((int)Scene.Arena, () => ArenaScene(enemyZ, bulletEffect));
        app.Load(Scene.Run);
        // After 2.5 s the active player exists. The spawn clip's EndSpawn is then sent by hand,
        // followed by 0.5 s more.
        Engine.Run(2.5f);
        PlayerBehaviour hero = RunManager.Instance.GetActivePlayer();
        Anim(hero, "EndSpawn");
        Engine.Run(0.5f);
        // Points the mouse at z = 6, the dummy's default position.
        Aim(new Vector3(0f, 0f, 6f));
        Engine.Frame();
        return hero;
    }

    /// <summary>The arena: the WorldManager with its wave manager and roots, the floor, and a dummy bot at its spawn point.</summary>
    private static void ArenaScene(float enemyZ, Effect bulletEffect)
    {
        GameObject world = new GameObject("WorldManager");
        world.SetActive(false);
        WorldManager worldManager = world.AddComponent<WorldManager>();
        Engine.Wire(worldManager, "worldRoot", Child(world, "World").transform);
        Engine.Wire(worldManager, "enemyRoot", Child(world, "Enemies").transform);
        Engine.Wire(worldManager, "waveManager", Child(world, "Waves", typeof(WaveManager)).GetComponent<WaveManager>());
        world.SetActive(true);
        // The floor is a 100 × 1 × 100 box with its centre at y = -0.5, so its top is y = 0. It
        // sits on the layer the mouse ray is cast against.
        BoxCollider floor = Child(world, "Floor", typeof(BoxCollider)).GetComponent<BoxCollider>();
        floor.gameObject.layer = LayerMask.NameToLayer("Mouse Raycast");
        floor.center = new Vector3(0f, -0.5f, 0f);
        floor.size = new Vector3(100f, 1f, 100f);

        GameObject bot = Engine.Prefab("DummyBot", typeof(Rigidbody), typeof(NavMeshAgent), typeof(AudioEntity), typeof(EnemyAlteredStates), typeof(DummyBot));
        DummyBot d = bot.GetComponent<DummyBot>();
        // Type 40 is the same id the enemy tests use for the dummy bot.
        Engine.Wire(d, "enemyType", (EnemyType)40);
        GameObject mesh = Child(bot, "Mesh", typeof(Animator), typeof(DummyBotAnimationEvents));
        Engine.Wire(mesh.GetComponent<DummyBotAnimationEvents>(), "owner", d);
        Engine.Wire(d, "mesh", mesh);
        // The hitbox is a sphere trigger of radius 1, half a unit up.
        Engine.Wire(d, "hitBox", Trigger(bot, "HitBox", "Enemy Combat", new Vector3(0f, 0.5f, 0f), 1f));
        GameObject bullet = DS(typeof(ProjectileBehaviour), Source.Enemy, 3f);
        Engine.Wire(bullet.GetComponent<ProjectileBehaviour>(), "initialDeflectable", true);
        // The bullet's effect comes from Play, so one test can make the dummy's shots slow the
        // hero.
        Engine.Wire(bullet.GetComponent<ProjectileBehaviour>(), "initialEffect", bulletEffect);
        Engine.Wire(d, "damageSource", bullet);
        // The dummy's pool holds three bullets.
        Engine.Wire(d, "numInstances", 3);
        Fill(bot, 0);

        EnemySpawn spawn = Child(world, "Spawn", typeof(EnemySpawn)).GetComponent<EnemySpawn>();
        // The spawn point has no radius and stands at z = enemyZ.
        Engine.Wire(spawn, "radius", 0f);
        spawn.transform.position = new Vector3(0f, 0f, enemyZ);
        dummy = Object.Instantiate(bot, worldManager.GetEnemyRoot()).GetComponent<DummyBot>();
        spawn.CreateEnemy(dummy);
    }
    #endregion

    #region Driving
    /// <summary>Attack pressed; if the hero took the swing, the attack clip fires its Attack and EndAttack events; released.</summary>
    private static void Attack(PlayerBehaviour hero)
    {
        Engine.Input.Press("Game/Attack");
        // Reads the private isAttacking flag so that the clip's events are sent only when the
        // press started a swing.
        if ((bool)typeof(PlayerBehaviour).GetField("isAttacking", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hero))
        {
            Anim(hero, "Attack");
            Anim(hero, "EndAttack");
        }
        Engine.Input.Release("Game/Attack");
        Engine.Frame();
    }

    /// <summary>The dummy bot's shooting clip reaches its event: it fires at the hero.</summary>
    private static void Shoot() => dummy.GetMesh().SendMessage("ShootEvent");

    /// <summary>Deflect pressed; the deflect clip fires Deflect, then EndDeflect once the window is over.</summary>
    private static void Deflect(PlayerBehaviour hero)
    {
        Press("Game/Deflect");
        Anim(hero, "Deflect");
        // The deflect window lasts 0.3 s before EndDeflect closes it.
        Engine.Run(0.3f);
        Anim(hero, "EndDeflect");
    }

    /// <summary>The dummy fires and the hero deflects in time; then the deflect cooldown passes.</summary>
    private static void Parry(PlayerBehaviour hero)
    {
        // The deflect starts 0.15 s after the shot, inside its flight. The 0.6 s after the deflect
        // is the wait before the next press.
        Shoot();
        Engine.Run(0.15f);
        Deflect(hero);
        Engine.Run(0.6f);
    }

    private static void Key(KeyCode key)
    {
        // Holds the key down for a single frame, then releases it.
        Engine.Input.Key(key, true);
        Engine.Frame();
        Engine.Input.Key(key, false);
    }

    /// <summary>
    /// Puts the mouse on the screen point of a world position, as seen by the main camera.
    /// </summary>
    private static void Aim(Vector3 point) => Engine.Input.MousePosition(Camera.main.WorldToScreenPoint(point));

    private static Vector3 Round(Vector3 v) => new Vector3(MathF.Round(v.x, 2), MathF.Round(v.y, 2), MathF.Round(v.z, 2));
    #endregion

    #region Placeholders
    /// <summary>
    /// Makes a sphere trigger child on the given layer, with the given centre and radius.
    /// </summary>
    private static Collider Trigger(GameObject parent, string name, string layer, Vector3 center, float radius)
    {
        SphereCollider c = Child(parent, name, typeof(SphereCollider)).GetComponent<SphereCollider>();
        c.gameObject.layer = LayerMask.NameToLayer(layer);
        c.isTrigger = true;
        c.center = center;
        c.radius = radius;
        return c;
    }
    #endregion
}
