using System.Linq;
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// The host's part of the first scene: the AppController object with its managers on children, wired to the
/// data in Resources, and the scene builders the start needs. Scene content is the engine's data, so only
/// these boot objects are built here, with blank placeholders for art.
/// </summary>
public static class Boot
{
    /// <summary>Registers the first scene (the logo, which holds the boot objects) and loads it.</summary>
    public static AppController Build()
    {
        Engine.RegisterScene((int)Scene.Logo, () =>
        {
            BootObjects();
            new GameObject("LogoMenu").AddComponent<LogoMenu>();
        });
        Engine.LoadFirstScene((int)Scene.Logo);
        return AppController.Instance;
    }

    /// <summary>The AppController object with its managers on children, as AppController.Awake requires.</summary>
    public static void BootObjects()
    {
        // The project's script execution order: the data is parsed before the managers read it.
        Engine.ExecutionOrder(typeof(JSONParser), -100);
        GameObject root = new GameObject("AppController");
        root.SetActive(false);
        Child(root, "ProgressionManager").AddComponent<ProgressionManager>();
        SoundtrackManager soundtrack = Child(root, "SoundtrackManager").AddComponent<SoundtrackManager>();
        Engine.Wire(soundtrack, "musicPackage", Resources.Load<AudioPackage>("Audio/Music"));
        Engine.Wire(soundtrack, "audioMixer", new UnityEngine.Audio.AudioMixer());

        GameObject stats = Child(root, "StatsManager");
        Engine.Wire(stats.AddComponent<StatsManager>(), "parser", stats.AddComponent<JSONParser>());
        Child(root, "EventManager").AddComponent<EventManager>();

        GameObject input = Child(root, "InputManager");
        input.AddComponent<PlayerInput>().actions = InputActionAsset.FromJson(Resources.Load<TextAsset>("InputActions").text);
        input.AddComponent<EventSystem>();
        input.AddComponent<Rumbler>();
        RectTransform cursorCanvas = new GameObject("CursorCanvas", typeof(RectTransform), typeof(Canvas)).GetComponent<RectTransform>();
        cursorCanvas.SetParent(input.transform);
        RectTransform cursor = new GameObject("Cursor", typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>();
        cursor.SetParent(cursorCanvas);
        JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("InputSprites").text, input.AddComponent<InputSprites>());
        PlayerControllerAim aim = Child(input, "PlayerControllerAim").AddComponent<PlayerControllerAim>();
        aim.sprite = aim.gameObject.AddComponent<SpriteRenderer>();
        aim.aim = aim.transform;
        InputManager inputManager = input.AddComponent<InputManager>();
        Engine.Wire(inputManager, "cursorCanvas", cursorCanvas);
        Engine.Wire(inputManager, "cursor", cursor);
        Engine.Wire(inputManager, "playerControllerAim", aim);

        Child(root, "TimeManager").AddComponent<TimeManager>();
        Child(root, "DevKeys").AddComponent<DevKeys>();

        AppController app = root.AddComponent<AppController>();
        Engine.Wire(app, "eradicatorData", Resources.Load<CharacterData>("Characters/Eradicator"));
        Engine.Wire(app, "slasherData", Resources.Load<CharacterData>("Characters/Slasher"));
        Engine.Wire(app, "gunslingerData", Resources.Load<CharacterData>("Characters/Gunslinger"));
        Engine.Wire(app, "sparkData", Resources.Load<CharacterData>("Characters/Spark"));
        Engine.Wire(app, "npcsData", Resources.LoadAll<NPCData>("NPCs").ToList());
        Engine.Wire(app, "fadeToBlackDuration", 0.5f);
        Engine.Wire(app, "loadingScreen", Child(root, "LoadingScreen").AddComponent<CanvasGroup>());
        Engine.Wire(app, "blackScreen", Child(root, "BlackScreen").AddComponent<CanvasGroup>());

        root.SetActive(true);
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }
}
