using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dorradex.Managers;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Object = UnityEngine.Object;

/// <summary>
/// The host's scene builders the tests share: what a scene holds that the scripts cannot build themselves (the
/// scenes' objects, with blank placeholders for art), built once for every test file.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The Run scene: the RunManager object with its managers, UI (HUD, pause with two inventory slots, tree map,
    /// run end, pop-ups, the dialog box with two answers), level and tree cameras, the world's tree map (its first
    /// node from firstNode, else the start and the boss) and the pet.
    /// </summary>
    public static void RunScene(Scene spawn, Func<GameObject, TreeMapNode> firstNode = null)
    {
        GameObject root = new GameObject("RunManager");
        root.SetActive(false);
        RunManager run = root.AddComponent<RunManager>();
        run.spawnWorld = spawn;
        Engine.Wire(run, "playerRoot", Child(root, "PlayerRoot").transform);
        GameObject pet = Child(root, "Pet", typeof(Animator));
        Fill(pet.AddComponent<AudioEntity>());
        pet.SetActive(false);
        Engine.Wire(run, "pet", pet);
        Engine.Wire(run, "rewardsLib", Resources.Load<RewardsLibrary>("RewardsLibrary"));
        LevelCamera level = Child(root, "LevelCamera").AddComponent<LevelCamera>();
        Camera cam = Child(level.gameObject, "Camera", typeof(Camera)).GetComponent<Camera>();
        cam.gameObject.tag = "MainCamera";
        Fill(Engine.Wire(level, "cam", cam));
        level.transform.SetPositionAndRotation(new Vector3(0f, 20f, 0f), Quaternion.Euler(90f, 0f, 0f));
        Engine.Wire(run, "levelCamera", level);
        TreeCamera tree = Child(root, "TreeCamera").AddComponent<TreeCamera>();
        Camera treeCam = Child(tree.gameObject, "Camera", typeof(Camera)).GetComponent<Camera>();
        treeCam.gameObject.tag = "MainCamera";
        treeCam.enabled = false;
        Engine.Wire(tree, "cam", treeCam);
        tree.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        Engine.Wire(tree, "offset", new Vector3(0f, 10f, 0f));
        Engine.Wire(run, "treeCamera", tree);
        TreeMap(root, tree, firstNode);

        GameObject ui = Child(root, "UI", typeof(RectTransform));
        UIManager manager = ui.AddComponent<UIManager>();
        foreach ((string field, Type controller) in new[] { ("hudCanvasGroup", typeof(HudUIController)), ("pauseCanvasGroup", typeof(PauseUIController)),
            ("treeMapCanvasGroup", typeof(TreeMapUIController)), ("deathCanvasGroup", typeof(DeathUIController)),
            ("popUpsCanvasGroup", typeof(PopUpsUIController)), ("dialogCanvasGroup", typeof(DialogController)) })
        {
            GameObject canvas = Child(ui, field);
            Engine.Wire(manager, field, canvas.AddComponent<CanvasGroup>());
            Component c = canvas.AddComponent(controller);
            if (c is HudUIController) Engine.Wire(c, "characterDataList", Enum.GetValues<CharacterType>().Select(AppController.Instance.GetCharacterData).ToList());
            if (c is PauseUIController) Engine.Wire(c, "inventorySlots", Enumerable.Range(0, 2).Select(i => Fill(Child(canvas, "Slot").AddComponent<InventorySlot>())).ToList());
            if (c is DeathUIController) foreach (string row in new[] { "genericDNA", "virusSamples" }) Engine.Wire(c, row, Child(Child(canvas, row + "Row"), row).AddComponent<TextMeshProUGUI>());
            if (c is DialogController dialog)
            {
                Engine.Wire(dialog, "messageDuration", 0.3f);
                Engine.Wire(dialog, "buttons", Enumerable.Range(0, 2).Select(i => Answer(dialog, i)).ToList());
            }
            Fill(c);
        }
        Fill(manager);
        ParticleManager particles = Child(root, "ParticleManager").AddComponent<ParticleManager>();
        foreach (string ps in new[] { "enemyDeathBloodPS", "enemyDeathPoisonPS", "enemyDeathLaserPS", "dnaSamplesPS", "bulletDestroyPS", "stoneDestroyPS" })
            Engine.Wire(particles, ps, Engine.Prefab(ps, typeof(ParticleSystem), typeof(ParticlesDNA)));
        Engine.Wire(particles, "activeSkillParticles", Enum.GetValues<CharacterType>().Select(c => Child(particles.gameObject, "Active" + c).AddComponent<ParticleSystem>()).ToList());
        Fill(particles);
        Child(root, "PoolManager").AddComponent<PoolManager>();
        EffectManager effects = Child(root, "EffectManager").AddComponent<EffectManager>();
        ForwardRendererData renderer = ScriptableObject.CreateInstance<ForwardRendererData>();
        renderer.rendererFeatures.AddRange(Enumerable.Range(0, 13).Select(_ => ScriptableObject.CreateInstance<ScriptableRendererFeature>()));
        Engine.Wire(effects, "rendererData", renderer);
        Engine.Wire(effects, "feedbacksList", new List<FeedbackObject>());
        Fill(effects);
        Child(root, "DnaManager").AddComponent<DnaManager>();
        root.SetActive(true);
        foreach (InventorySlot slot in Object.FindObjectsOfType<InventorySlot>()) slot.GetCanvasGroup().alpha = 0f;
    }

    /// <summary>The tree map manager with the world's tree and the map's root (both inactive until the map opens), its cursor and camera.</summary>
    private static void TreeMap(GameObject root, TreeCamera treeCamera, Func<GameObject, TreeMapNode> firstNode)
    {
        TreeMapManager manager = Child(root, "TreeMapManager").AddComponent<TreeMapManager>();
        GameObject map = Child(manager.gameObject, "Tree");
        map.SetActive(false);
        Type treeType = typeof(TreeMapManager).GetNestedType("WorldTree", BindingFlags.NonPublic);
        object tree = Activator.CreateInstance(treeType);
        treeType.GetField("worldTree").SetValue(tree, map);
        treeType.GetField("firstNode").SetValue(tree, firstNode?.Invoke(map) ?? Node(map, 0, Vector3.zero, Node(map, 1, new Vector3(0f, 0f, 10f))));
        treeType.GetField("nodeShops").SetValue(tree, Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(TreeMapManager).GetNestedType("ShopNodeGroup", BindingFlags.NonPublic))));
        System.Collections.IList worlds = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(treeType));
        worlds.Add(tree);
        Engine.Wire(manager, "worlds", worlds);
        Engine.Wire(manager, "treeCamera", treeCamera);
        Engine.Wire(treeCamera, "playerCursor", Engine.Wire(manager, "playerCursor", Child(manager.gameObject, "Cursor")).transform);
        GameObject shown = Child(manager.gameObject, "TreeMapRoot");
        shown.SetActive(false);
        Engine.Wire(manager, "treeMapRoot", shown);
        Fill(manager);
    }

    /// <summary>A node of the tree map at the given place, clickable, with lines to the next nodes.</summary>
    public static TreeMapNode Node(GameObject map, int id, Vector3 position, params TreeMapNode[] next)
    {
        GameObject go = Child(map, "Node" + id, typeof(BoxCollider));
        go.transform.position = position;
        go.layer = LayerMask.NameToLayer("Menu Mouse Raycast");
        go.GetComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
        TreeMapNode node = go.AddComponent<TreeMapNode>();
        node.nodeId = id;
        Engine.Wire(node, "connectedNodes", new List<TreeMapNode>(next));
        Engine.Wire(node, "connectionLines", Array.ConvertAll(next, n => Child(go, "Line").AddComponent<LineRenderer>()).ToList());
        Engine.Wire(node, "content", Fill(Child(go, "Content").AddComponent<TreeMapNodeContent>()));
        return Fill(node);
    }

    /// <summary>An answer button of the dialog box, with its label.</summary>
    private static DialogButton Answer(DialogController dialog, int i)
    {
        GameObject go = Child(dialog.gameObject, "Answer" + i, typeof(UnityEngine.UI.LayoutElement), typeof(CanvasGroup), typeof(UnityEngine.UI.Button));
        Child(go, "Text", typeof(TextMeshProUGUI), typeof(LocalizeTM));
        return Engine.Wire(go.AddComponent<DialogButton>(), "dialogController", dialog);
    }

    /// <summary>
    /// The first world: the WorldManager with its wave manager, roots and room prefabs (none for the tutorial), set up
    /// further by setup before it wakes; gives the manager's object.
    /// </summary>
    public static GameObject WorldScene(bool rooms, Action<WorldManager> setup = null)
    {
        GameObject go = new GameObject("WorldManager");
        go.SetActive(false);
        WorldManager world = go.AddComponent<WorldManager>();
        Engine.Wire(world, "worldRoot", Child(go, "WorldRoot").transform);
        Engine.Wire(world, "enemyRoot", Child(go, "EnemyRoot").transform);
        WaveManager waves = Child(go, "WaveManager").AddComponent<WaveManager>();
        Engine.Wire(world, "waveManager", waves);
        EnemiesLibrary enemies = ScriptableObject.CreateInstance<EnemiesLibrary>();
        enemies.bloodWorldEnemies = new WorldEnemyGroup { baseEnemies = new EnemyGroup(), genericEnemies = new EnemyGroup() };
        foreach (int id in new[] { 10, 11, 12, 13, 14, 15, 0, 1 }) enemies.bloodWorldEnemies.baseEnemies.easy.Add(Enemy(id));
        Engine.Wire(waves, "enemiesLibrary", enemies);
        Engine.Wire(world, "combatRoomPrefabs", rooms ? new List<GameObject> { Room<CombatRoomController>(Engine.Prefab("Trap")) } : new List<GameObject>());
        Engine.Wire(world, "questRoomPrefabs", rooms ? new List<GameObject> { Room<RoomController>() } : new List<GameObject>());
        Engine.Wire(world, "bossRoomPrefabs", rooms ? new List<GameObject> { Room<BossRoomController>() } : new List<GameObject>());
        foreach (string list in new[] { "challengeRoomPrefabs", "shopRoomPrefabs" }) Engine.Wire(world, list, new List<GameObject>());
        Engine.Wire(world, "handicapPrefabs", new List<RoomHandicap>());
        setup?.Invoke(world);
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// A room prefab: its base, the player's spawn point and one layout of three enemy spawns and the given traps; a room
    /// other than a combat room has the exit pet 6 ahead.
    /// </summary>
    public static GameObject Room<T>(params GameObject[] traps) where T : RoomController
    {
        GameObject room = Engine.Prefab(typeof(T).Name, typeof(T));
        T controller = room.GetComponent<T>();
        GameObject baseRoom = Child(room, "Base");
        Engine.Wire(controller, "baseRoom", baseRoom);
        Engine.Wire(controller, "playerSpawningPoint", Child(room, "Spawn").transform);
        InstantiableAssets layout = new InstantiableAssets { assets = Engine.Prefab("Layout"), traps = traps };
        for (int i = 0; i < 3; i++) Child(layout.assets, "EnemySpawn").AddComponent<EnemySpawn>().transform.position = new Vector3(i * 4f, 0f, 8f);
        Engine.Wire(controller, "instantiableAssets", new List<InstantiableAssets> { layout });
        if (!(controller is CombatRoomController))
        {
            GameObject exit = Child(baseRoom, "Pet", typeof(SphereCollider));
            exit.transform.position = new Vector3(0f, 0f, 6f);
            SphereCollider trigger = exit.GetComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 2f;
            Pet pet = exit.AddComponent<Pet>();
            Engine.Wire(pet, "trigger", trigger);
            Engine.Wire(pet, "mesh", Child(exit, "Mesh", typeof(Animator)));
        }
        return room;
    }

    /// <summary>An enemy prefab of the given id, with the parts the base enemy reaches for.</summary>
    public static EnemyBehaviour Enemy(int id)
    {
        GameObject go = Engine.Prefab("Enemy" + id, typeof(UnityEngine.AI.NavMeshAgent), typeof(CapsuleCollider), typeof(EnemyAlteredStates), typeof(EnemyBehaviour));
        EnemyBehaviour enemy = go.GetComponent<EnemyBehaviour>();
        Engine.Wire(enemy, "enemyType", (EnemyType)id);
        Engine.Wire(enemy, "mesh", Child(go, "Mesh", typeof(Animator)));
        Engine.Wire(enemy, "rotationRoot", Child(go, "Rotation").transform);
        Engine.Wire(enemy, "particlesRoot", go.transform);
        return enemy;
    }

    /// <summary>A damage source prefab: a trigger sphere with a kinematic body on the Damage Source layer.</summary>
    public static GameObject DS(Type kind, Source source, float lifeTime = 0f)
    {
        GameObject ds = Engine.Prefab(kind.Name, typeof(SphereCollider), typeof(Rigidbody), typeof(AudioEntity), kind);
        ds.layer = LayerMask.NameToLayer("Damage Source");
        ds.GetComponent<SphereCollider>().isTrigger = true;
        ds.GetComponent<Rigidbody>().isKinematic = true;
        Engine.Wire(ds.GetComponent(kind), "initialSource", source);
        Engine.Wire(ds.GetComponent(kind), "lifeTime", lifeTime);
        return Fill(ds);
    }

    /// <summary>An action pressed and released within one frame.</summary>
    public static void Press(string action)
    {
        Engine.Input.Press(action);
        Engine.Input.Release(action);
        Engine.Frame();
    }

    /// <summary>The hero's clip reaches an animation event.</summary>
    public static void Anim(PlayerBehaviour hero, string animationEvent) => hero.GetMesh().SendMessage(animationEvent);

    /// <summary>The one object of the scene holding a T of that name.</summary>
    public static T Named<T>(string name) where T : Component => Object.FindObjectsOfType<T>().Single(c => c.name == name);

    /// <summary>A child object (a UI one under a UI parent) with the given components.</summary>
    public static GameObject Child(GameObject parent, string name, params Type[] types)
    {
        GameObject go = parent != null && parent.transform is RectTransform || types.Contains(typeof(RectTransform)) ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        foreach (Type t in types.Where(t => t != typeof(RectTransform))) go.AddComponent(t);
        return go;
    }

    /// <summary>A child holding the component (after the given ones), its art and widgets filled with blank placeholders.</summary>
    public static T Add<T>(GameObject parent, string name, params Type[] with) where T : Component
    {
        GameObject go = Child(parent, name, with);
        if (typeof(T) == typeof(LocalizeTM)) go.AddComponent<TextMeshProUGUI>();
        return Fill(go.GetComponent<T>() ?? go.AddComponent<T>(), 0);
    }

    /// <summary>
    /// The scene's art and widgets: every unset serialized reference of c (and of its plain serializable fields) gets a
    /// blank placeholder (objects, transforms, the engine's components, labels, assets; the game's own components
    /// while depth is 1 or more, filled in turn while it is above 1); colliders stay as wired.
    /// </summary>
    public static T Fill<T>(T c, int depth = 2) where T : Component
    {
        for (Type t = c.GetType(); t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                object value = f.GetValue(c);
                if (value == null || (value is Object o && !o)) f.SetValue(c, Placeholder(f.FieldType, c.gameObject, f.Name, depth) ?? value);
                else if (value.GetType().GetCustomAttribute<SerializableAttribute>() != null && value.GetType().IsClass && !(value is string) && !(value is System.Collections.IList))
                    foreach (FieldInfo g in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                        if (g.GetValue(value) == null && Placeholder(g.FieldType, c.gameObject, g.Name, depth) is object v) g.SetValue(value, v);
            }
        return c;
    }

    /// <summary>Fill for each of the game's components on go and its children.</summary>
    public static GameObject Fill(GameObject go, int depth = 2)
    {
        foreach (MonoBehaviour c in go.GetComponentsInChildren<MonoBehaviour>(true)) Fill(c, depth);
        return go;
    }

    private static object Placeholder(Type type, GameObject parent, string name, int depth)
    {
        if (type == typeof(GameObject)) return Child(parent, name);
        if (type == typeof(Transform)) return Child(parent, name).transform;
        if (type == typeof(RectTransform)) return Child(parent, name, typeof(RectTransform)).transform;
        if (typeof(ScriptableObject).IsAssignableFrom(type)) return type.IsAbstract ? null : ScriptableObject.CreateInstance(type);
        if (!typeof(Component).IsAssignableFrom(type)) return typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
        if (type.IsAbstract || typeof(Collider).IsAssignableFrom(type) || depth < 1 && type.Assembly != typeof(GameObject).Assembly && type != typeof(LocalizeTM)) return null;
        GameObject go = Child(parent, name);
        if (type == typeof(LocalizeTM)) go.AddComponent<TextMeshProUGUI>();
        if (typeof(UnityEngine.UI.Selectable).IsAssignableFrom(type)) go.AddComponent<UnityEngine.UI.Image>();
        if (go.transform is RectTransform && typeof(MonoBehaviour).IsAssignableFrom(type)) go.AddComponent<CanvasGroup>();
        Component added = go.AddComponent(type);
        if (depth > 1 && added is MonoBehaviour) Fill(added, depth - 1);
        return added;
    }
}
