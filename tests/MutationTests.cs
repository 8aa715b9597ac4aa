/*
 * Drives whole runs in the test engine and checks mutations, the shop and active skills. Each test
 * first calls Run, which starts from Fresh.Start and builds the Run and world objects. It then
 * acts through the game's own entry points: it picks orbs, drags DNA pieces, publishes events and
 * presses input actions. Engine.Frame or Engine.Run let that work settle. Room enters a room
 * through the WorldManager, and the tests place pieces before doing so. Place and Drag stand in
 * for the player on the DNA table. Every test ends by asserting that Engine.Exceptions stayed
 * empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dorradex.Managers;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Scenes;

public class MutationTests
{
    [Fact]
    public void StatOrbOffersPiecesAndTheChosenOneIsPlacedOnAFreeSlot()
    {
        RunManager run = Run();
        DnaManager dna = DnaManager.Instance;
        // Picking the stat orb opens the mutation offer, and the frame lets the pieces and the DNA
        // pause screen appear before they are read.
        Reward(RewardItemType.StatSkill).GetComponent<RewardOrb>().PickOrb();
        Engine.Frame();

        List<DnaPiece> offered = Offered(dna);
        Assert.Equal(2, offered.Count);
        Assert.All(offered, p => Assert.Equal(SkillType.Stat, p.GetSkill().GetSkillType()));
        Assert.Equal(PauseScreen.DNA, run.GetUIManager().GetPauseUI().GetCurrentScreen());

        // A zero-delta pointer press picks the first choice, and the test then treats offered[0]
        // as the piece that choice made ready to place.
        UnityEngine.Object.FindObjectsOfType<MutationChoice>()[0].OnPointerDown(Pointer(Vector2.zero));
        Engine.Frame();
        DnaPiece piece = offered[0];
        Vector3 start = piece.GetPosition();
        // The table is 9 by 9 cells of 100 by 60, about 900 by 540, so a drop at (5000, 5000)
        // misses every slot. The piece must return to its start and stay waiting to be placed.
        Drag(piece, new Vector2(5000, 5000));
        Assert.Equal(start, piece.GetPosition());
        Assert.True(dna.HasPieceToPlace());

        int acquired = AppController.Instance.GetProgressionManager().GetRunStats().mutationsAcquired;
        // Slot entries can be null, so the first non-null one is the drop target.
        DnaSlot slot = dna.GetDnaTable().GetSlots().Cast<DnaSlot>().First(s => s != null);
        Drag(piece, slot.GetPosition());
        Engine.Frame();

        Vector2Int cell = dna.GetDnaTable().GetCellXY(piece);
        Assert.Same(piece, dna.GetDnaTable().GetPiece(cell.x, cell.y));
        Skill skill = piece.GetSkill();
        Assert.Same(run.GetPlayerRoot(), skill.transform.parent);
        Assert.Equal(SkillType.Stat, skill.GetSkillType());
        // Unity's bool conversion is false for a destroyed object, so this checks that the covered
        // slot was removed. The count below uses the same conversion to see that at least four
        // live slots remain.
        Assert.False(slot);
        Assert.True(dna.GetDnaTable().GetSlots().Cast<DnaSlot>().Count(s => s) >= 4);
        Assert.Equal(acquired + 1, AppController.Instance.GetProgressionManager().GetRunStats().mutationsAcquired);
        Assert.False(dna.HasPieceToPlace());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FamilyOrbOffersTwoDifferentPiecesOfItsFamilyAtMostOneSpecial()
    {
        Run();
        // The damage orb must offer two different skill ids, each of the Damage or Special family,
        // with at most one Special.
        Reward(RewardItemType.DamageSkill).GetComponent<RewardOrb>().PickOrb();
        Engine.Frame();

        List<Skill> skills = Offered(DnaManager.Instance).Select(p => p.GetSkill()).ToList();
        Assert.Equal(2, skills.Count);
        Assert.All(skills, s => Assert.Contains(s.GetMutationFamily(), new[] { MutationFamily.Damage, MutationFamily.Special }));
        Assert.True(skills.Count(s => s.GetMutationFamily() == MutationFamily.Special) <= 1);
        Assert.NotEqual(skills[0].GetId(), skills[1].GetId());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SpikeAuraReadsItsDataAndStartsAndStopsWithTheRoom()
    {
        RunManager run = Run();
        // Skill 38 is placed before the room is entered, so the room's start reaches it.
        Place(38, SkillType.Neutral);
        Room<RoomController>(null);

        // Inactive children are searched as well, since the aura object is switched off and on
        // with the room. It is found by its name prefix.
        AreaBehaviour spikes = run.GetPlayerRoot().GetComponentsInChildren<AreaBehaviour>(true).First(a => a.name.StartsWith("spikesArmorDS"));
        Assert.Equal(4f, spikes.GetDamage());
        Assert.Equal(30, run.GetActivePlayer().GetContactDamageReduction());

        // Finishing the room must deactivate the aura, and starting it again must reactivate it,
        // each after one frame.
        AppController.Instance.GetEventManager().Publish(new OnRoomFinished(WorldManager.Instance.GetActiveRoom()));
        Engine.Frame();
        Assert.False(spikes.gameObject.activeSelf);
        AppController.Instance.GetEventManager().Publish(new OnRoomStarted(WorldManager.Instance.GetActiveRoom(), true));
        Engine.Frame();
        Assert.True(spikes.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void StatSkillsStackOnePerPieceAndADashSkillGrowsWithItsSecondPiece()
    {
        RunManager run = Run();
        PlayerBehaviour player = run.GetActivePlayer();
        // Two pieces of stat skill 0 must give two StatSkill00 components, with damage reaching
        // 11. The 3 passed to Assert.Equal compares to three decimal places.
        Place(0, SkillType.Stat);
        Place(0, SkillType.Stat);
        Engine.Frame();
        Assert.Equal(2, run.GetPlayerRoot().GetComponentsInChildren<StatSkill00>().Length);
        Assert.Equal(11f, player.GetCurrentDamage(), 3);

        // Skill 58 behaves differently from the stat skill. One piece gives a dash regen of 1.275,
        // and a second piece adds no component but changes the value to 1.2.
        Place(58, SkillType.Neutral);
        Engine.Frame();
        Assert.Equal(1.275f, player.GetCurrentDashRegen(), 3);
        Place(58, SkillType.Neutral);
        Engine.Frame();
        Assert.Single(run.GetPlayerRoot().GetComponentsInChildren<NeutralSkill58>());
        Assert.Equal(1.2f, player.GetCurrentDashRegen(), 3);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AlterationCountsTheFilledCellsAroundIt()
    {
        Run();
        // The alteration's count is 1 with only itself on the table and 2 after a stat piece
        // joins. Its label shows the count followed by a coloured "/5".
        DnaPiece alteration = Place(21, SkillType.Alteration);
        Assert.Equal(1, alteration.GetClosePiecesCount());
        Place(1, SkillType.Stat);
        Assert.Equal(2, alteration.GetClosePiecesCount());
        Assert.Equal("2<color=#FFF000>/5", alteration.GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.name == "countText").text);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ShopStocksPricedItemsSellsForCellsRefreshesAndDiscounts()
    {
        Run();
        ProgressionManager progression = AppController.Instance.GetProgressionManager();
        // Upgrades 29 and 37 are unlocked before the shop room is built, so its stock is rolled
        // with them in place.
        progression.GetUnlocks().AddUpgradeToUnlocked(29, true);
        progression.GetUnlocks().AddUpgradeToUnlocked(37, true);
        List<Shop> shops = null;
        ShopRefresh refresh = null;
        // The setup runs before Room fills and wakes the shop, so the three Shop stands under
        // Stands and the ShopRefresh stand are already wired and are not replaced by placeholders.
        ShopController shop = Room<ShopController>(room =>
        {
            GameObject stands = Child(room.gameObject, "Stands");
            shops = Enumerable.Range(0, 3).Select(i => Stand<Shop>(stands.transform, i)).ToList();
            Engine.Wire(room, "shopRoot", stands);
            refresh = Stand<ShopRefresh>(room.transform, 3);
            Engine.Wire(refresh, "shopOwner", room);
        });
        Assert.All(shops, s => Assert.NotEqual(RewardItemType.NoItem, s.GetItemType()));
        Assert.Single(shops, s => s.GetItemType() == RewardItemType.Health);
        Shop health = shops.First(s => s.GetItemType() == RewardItemType.Health);
        int price = int.Parse(health.GetComponentInChildren<TextMeshPro>().text);
        // The health price must be 30 or 28, and exactly one stand's price label must be green.
        Assert.Contains(price, new[] { 30, 28 });
        Assert.Single(shops, s => s.GetComponentInChildren<TextMeshPro>(true).color == Color.green);

        PlayerBehaviour player = RunManager.Instance.GetActivePlayer();
        // The player is switched on and the cutscene-finished event is published before input. The
        // player is moved onto the stand, and a frame passes so its trigger sees the player.
        player.gameObject.SetActive(true);
        AppController.Instance.GetEventManager().Publish(new OnCutsceneFinished());
        player.transform.position = health.transform.position;
        Engine.Frame();
        // With no cells the interaction buys nothing. After earning 200 it buys, so with a price
        // of 30 the balance becomes 170.
        Press("Game/Interact");
        Assert.False(health.IsItemBought());
        progression.EarnCells(200);
        Press("Game/Interact");
        Assert.True(health.IsItemBought());
        Assert.Equal(200 - price, (int)progression.GetCells());

        // The orbs are recorded before the refresh. The refresh must cost 100 (200 - 30 - 100 = 70
        // at price 30) and give every unbought stand a new orb, while the bought stand stays
        // bought.
        List<RewardOrb> before = shops.Select(s => s.GetComponentInChildren<RewardOrb>()).ToList();
        player.transform.position = refresh.transform.position;
        Engine.Frame();
        Engine.Frame();
        Press("Game/Interact");
        Assert.Equal(100 - price, (int)progression.GetCells());
        Assert.All(shops.Where(s => s != health), s => Assert.DoesNotContain(s.GetComponentInChildren<RewardOrb>(), before));
        Assert.True(health.IsItemBought());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ActiveWaveTurnsAnEnemyShotBackToThePlayersSide()
    {
        RunManager run = Run();
        Place(47, SkillType.Neutral);
        Room<RoomController>(null);
        // The active is used before the shot exists. Within 0.3 s, skill 47 must hand the shot to
        // the player's side, flying right instead of left.
        AppController.Instance.GetEventManager().Publish(new OnPlayerActiveUsed());
        ProjectileBehaviour shot = EnemyShot(run);
        Engine.Run(0.3f);
        Assert.Equal(Source.Player, shot.GetSource());
        Assert.Equal(Vector3.right, shot.GetDirection());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ActiveDomeDestroysEnemyShotsOnlyWhileItLasts()
    {
        RunManager run = Run();
        Place(48, SkillType.Neutral);
        Room<RoomController>(null);
        // While skill 48's active lasts, a shot is deactivated within 0.3 s. After 3 more seconds,
        // a new shot must survive the same 0.3 s.
        AppController.Instance.GetEventManager().Publish(new OnPlayerActiveUsed());
        ProjectileBehaviour during = EnemyShot(run);
        Engine.Run(0.3f);
        Assert.False(during.gameObject.activeSelf);
        Engine.Run(3f);
        ProjectileBehaviour after = EnemyShot(run);
        Engine.Run(0.3f);
        Assert.True(after.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void EverySkillAssetStartsWhenPlaced()
    {
        List<SkillSO> skills = null;
        do
        {
            Run();
            // The assets of the three families are loaded once. ??= keeps the shrinking list
            // across loop passes, so each fresh run only takes the skills not placed yet.
            skills ??= new[] { "Neutral", "Alteration", "Stat" }.SelectMany(f => Resources.LoadAll<SkillSO>("Skills/" + f)).ToList();
            // Skills are placed in list order and removed as placed, until the list is empty or no
            // live slot is left. The room then starts them all, and the outer loop opens a new run
            // for the rest.
            for (; skills.Count > 0 && DnaManager.Instance.GetDnaTable().GetSlots().Cast<DnaSlot>().Any(s => s); skills.RemoveAt(0))
            {
                Place(skills[0].id, skills[0].type);
            }
            Room<RoomController>(null);
            Engine.Run(1);
            Assert.Empty(Engine.Exceptions);
        }
        while (skills.Count > 0);
    }

    // ---- the run scene: what the Run scene and the world scene would hold ----

    private static RunManager Run()
    {
        // Fresh.Start comes before scene registration. The scene callback boots the shared objects
        // and then builds the run, and the closure hands the built RunManager back to the caller.
        Fresh.Start();
        RunManager run = null;
        Engine.RegisterScene((int)Scene.Run, () =>
        {
            Boot.BootObjects();
            run = BuildRun();
        });
        Engine.LoadFirstScene((int)Scene.Run);
        Engine.Frame();
        // Publishing the world-loaded event with NO_WORLD and RunHub, then one frame, finishes the
        // run's start before the test acts.
        AppController.Instance.GetEventManager().Publish(new OnWorldLoaded(World.NO_WORLD, Scene.RunHub));
        Engine.Frame();
        return run;
    }

    /// <summary>
    /// The root stays inactive while its parts are added and wired, because Unity runs Awake on an
    /// inactive object's components only when it is activated. The managers therefore wake with
    /// every reference set. Depth 0 in Fill gives engine placeholders only, not game components.
    /// </summary>
    private static RunManager BuildRun()
    {
        GameObject root = new GameObject("Run");
        root.SetActive(false);
        RunManager run = Fill(root.AddComponent<RunManager>(), 0);
        GameObject ui = Child(root, "UI", typeof(RectTransform));
        UIManager uiManager = Add<UIManager>(ui, "UIManager");
        // popUpsCanvasGroup and hudCanvasGroup already exist as children because filling UIManager
        // created a child named after each unset field.
        PopUpsUIController popUps = uiManager.transform.Find("popUpsCanvasGroup").gameObject.AddComponent<PopUpsUIController>();
        Fill(Engine.Wire(popUps, "interactionMessage", Fill(Engine.Wire(Add<InteractionMessage>(ui, "InteractionMessage"), "billboard", Add<Billboard>(ui, "Billboard")), 0)), 0);
        Fill(Engine.Wire(uiManager.transform.Find("hudCanvasGroup").gameObject.AddComponent<HudUIController>(), "characterDataList", new List<CharacterData> { AppController.Instance.GetCharacterData(CharacterType.Eradicator) }), 0);
        PauseUIController pause = Fill(uiManager.GetPauseCanvasGroup().gameObject.AddComponent<PauseUIController>(), 0);
        DnaUIController dnaUI = Add<DnaUIController>(ui, "DnaUI", typeof(CanvasGroup));
        Engine.Wire(dnaUI, "familyColors", new List<Color> { Color.white, Color.red, Color.green, Color.white, Color.red });
        Engine.Wire(dnaUI, "alterationTypesIcon", new List<Sprite> { null });
        Engine.Wire(pause, "dnaUI", dnaUI);
        Engine.Wire(pause, "characterDataUI", Add<CharacterDataUI>(ui, "CharacterDataUI"));

        DnaManager dna = Add<DnaManager>(ui, "Dna");
        DnaTable table = Add<DnaTable>(ui, "Table");
        // The table is 9 by 9 with cells of 100 by 60, which the drag targets in the tests rely
        // on.
        Engine.Wire(table, "width", 9);
        Engine.Wire(table, "height", 9);
        Engine.Wire(table, "cellSize", new Vector2(100, 60));
        Engine.Wire(dna, "table", table);
        MutationSelectUIController selection = Add<MutationSelectUIController>(ui, "Choices", typeof(CanvasGroup));
        // Two choices are made, matching the two pieces an orb offers.
        Engine.Wire(selection, "mutationChoices", Enumerable.Range(0, 2).Select(i => Add<MutationChoice>(selection.gameObject, "Choice" + i, typeof(Animator))).ToList());
        Engine.Wire(dna, "pieceSelection", selection);
        DnaPiece piece = Engine.Prefab("Piece", typeof(RectTransform)).AddComponent<DnaPiece>();
        // A piece's slot and connection lists each hold four blank children.
        Engine.Wire(piece, "provSlots", Blanks(piece.gameObject, "Slot"));
        Engine.Wire(dna, "piecePrefab", Fill(Engine.Wire(piece, "connections", Blanks(piece.gameObject, "Connection")), 0).gameObject);
        DnaSlot slot = Engine.Prefab("Slot", typeof(RectTransform)).AddComponent<DnaSlot>();
        Engine.Wire(dna, "slotPrefab", Fill(Engine.Wire(slot, "connections", Blanks(slot.gameObject, "Connection")), 0).gameObject);

        Child(root, "Pool", typeof(PoolManager));
        UnityEngine.Rendering.Universal.ForwardRendererData renderer = ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.ForwardRendererData>();
        renderer.rendererFeatures.AddRange(Enumerable.Range(0, 13).Select(_ => ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.ScriptableRendererFeature>()));
        Engine.Wire(Engine.Wire(Add<EffectManager>(root, "Effects"), "rendererData", renderer), "customPostProcessing", new Material());
        ParticleManager particles = Engine.Wire(Child(root, "Particles").AddComponent<ParticleManager>(), "comboText", Engine.Prefab("Combo", typeof(DamageNumber)).GetComponent<DamageNumber>());
        Engine.Wire(particles, "activeSkillParticles", Enum.GetValues<CharacterType>().Select(c => Child(particles.gameObject, "Active" + c).AddComponent<ParticleSystem>()).ToList());
        // Unset GameObject fields of the particle manager get prefabs carrying a ParticleSystem
        // before the remaining fields are filled.
        Fill(Prefabs(particles, typeof(ParticleSystem)), 0);
        GameObject camera = Child(root, "Camera", typeof(Camera));
        camera.tag = "MainCamera";
        // The camera is tagged MainCamera so lookups of the main camera find it.
        Engine.Wire(run, "levelCamera", Engine.Wire(camera.AddComponent<LevelCamera>(), "cam", camera.GetComponent<Camera>()));
        Engine.Wire(run, "rewardsLib", Resources.Load<RewardsLibrary>("RewardsLibrary"));
        root.SetActive(true);

        GameObject world = new GameObject("World");
        world.SetActive(false);
        // The world object follows the same pattern: filled while inactive, then activated to
        // wake.
        Fill(world.AddComponent<WorldManager>(), 0);
        world.SetActive(true);
        return run;
    }

    /// <summary>Four blank objects under parent, as a piece's slot and connection lists hold them.</summary>
    private static List<GameObject> Blanks(GameObject parent, string name) => Enumerable.Range(0, 4).Select(i => Child(parent, name + i)).ToList();

    /// <summary>A room of the world scene, entered as the run's first room.</summary>
    private static T Room<T>(Action<T> setup) where T : RoomController
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T room = go.AddComponent<T>();
        // The setup runs before Fill, because Fill only sets fields that are still unset, so
        // values wired here survive.
        setup?.Invoke(room);
        Fill(room, 0);
        go.SetActive(true);
        Engine.Frame();
        // The room is activated and given a frame to wake before the teleport, which carries no
        // reward item. Another frame then lets the entry take effect.
        WorldManager.Instance.TeleportToRoom(room, RewardItemType.NoItem, true);
        Engine.Frame();
        return room;
    }

    /// <summary>An interactive stand with its trigger, 10 units from the next.</summary>
    private static T Stand<T>(Transform parent, int i) where T : InteractiveObject
    {
        T stand = Add<T>(parent.gameObject, typeof(T).Name + i, typeof(SphereCollider));
        // Stands sit 10 units apart on the x axis, each with a trigger sphere wired as its
        // trigger.
        stand.transform.position = new Vector3(10 * i, 0, 0);
        SphereCollider trigger = stand.GetComponent<SphereCollider>();
        trigger.isTrigger = true;
        return Engine.Wire(stand, "trigger", trigger);
    }

    /// <summary>An enemy's deflectable shot fired at the player from 5 units to its right.</summary>
    private static ProjectileBehaviour EnemyShot(RunManager run)
    {
        GameObject bullet = Engine.Prefab("Bullet", typeof(SphereCollider), typeof(Rigidbody), typeof(ProjectileBehaviour));
        bullet.layer = LayerMask.NameToLayer("Damage Source");
        bullet.GetComponent<Collider>().isTrigger = true;
        // The prefab is an enemy-sourced, deflectable projectile on the Damage Source layer, and
        // an instance of it is what gets shot.
        Engine.Wire(Engine.Wire(bullet.GetComponent<ProjectileBehaviour>(), "initialSource", Source.Enemy), "initialDeflectable", true);
        Engine.Wire(bullet.GetComponent<ProjectileBehaviour>(), "meshRoot", Child(bullet, "Mesh"));
        ProjectileBehaviour shot = UnityEngine.Object.Instantiate(bullet).GetComponent<ProjectileBehaviour>();
        // The shot starts 5 units to the player's right, heading left toward the player.
        shot.Shoot(run.GetActivePlayer().GetPosition() + new Vector3(5, 0, 0), Vector3.left, 20, 10);
        return shot;
    }

    private static GameObject Reward(RewardItemType type)
    {
        GameObject orb = RunManager.Instance.CreateReward(type, Vector3.zero);
        // The frame lets the newly created orb initialise before it is picked.
        Engine.Frame();
        return orb;
    }

    private static List<DnaPiece> Offered(DnaManager dna)
    {
        // possiblePieces is private and read by reflection. ToList copies it, so later changes to
        // the manager's list leave the test's list unchanged.
        return ((List<DnaPiece>)typeof(DnaManager).GetField("possiblePieces", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dna)).ToList();
    }

    /// <summary>Creates a piece of the skill (as the dev keys do) and drops it on the first free slot.</summary>
    private static DnaPiece Place(int id, SkillType type)
    {
        DnaManager.Instance.CreateDnaPiece(id, type);
        Engine.Frame();
        // The newly created piece is taken as the last DnaPiece under the manager, so this relies
        // on new pieces being added after existing ones.
        DnaPiece piece = DnaManager.Instance.GetComponentsInChildren<DnaPiece>().Last();
        Drag(piece, DnaManager.Instance.GetDnaTable().GetSlots().Cast<DnaSlot>().First(s => s != null).GetPosition());
        Engine.Frame();
        return piece;
    }

    private static void Drag(DnaPiece piece, Vector2 to)
    {
        PointerEventData e = Pointer(Vector2.zero);
        piece.OnPointerDown(e);
        piece.OnBeginDrag(e);
        // One drag moves the piece by the target minus its current place. A piece at (0, 0)
        // dropped on a slot at (300, 120) gets a delta of (300, 120). Down, begin and up reuse one
        // zero-delta event.
        piece.OnDrag(Pointer(to - (Vector2)piece.GetPosition()));
        piece.OnPointerUp(e);
    }

    private static void Press(string action)
    {
        // Unlike Scenes.Press, each step here gets its own frame, so one frame sees the action
        // held before it is released.
        Engine.Input.Press(action);
        Engine.Frame();
        Engine.Input.Release(action);
        Engine.Frame();
    }

    private static PointerEventData Pointer(Vector2 delta) => new PointerEventData(EventSystem.current) { delta = delta };

    /// <summary>Unset prefab fields (GameObject) of the component get placeholder prefabs with the given components.</summary>
    private static T Prefabs<T>(T c, params Type[] with) where T : Component
    {
        // Only non-public GameObject fields that are still null get a placeholder prefab, named
        // after the field.
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(GameObject) && f.GetValue(c) == null))
        {
            f.SetValue(c, Engine.Prefab(f.Name, with));
        }
        return c;
    }
}
