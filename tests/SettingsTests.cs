/*
 * Tests for the settings menu, language switching and key rebinding, run against a simulated
 * engine. Each test calls Fresh.Start and Boot.Build, builds the UI components by hand, and uses
 * Engine.Wire to set their private fields. It then advances time with Engine.Frame or Engine.Run
 * and checks screen, quality, PlayerPrefs, input bindings and shown text. Persistence tests keep
 * the string from the first Fresh.Start, call Application.Quit, and pass that string to a second
 * Fresh.Start to simulate a restart. Each test ends by asserting that Engine.Exceptions is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorradex.Managers;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit makes a new instance for every test and calls Dispose after it, so the Locale reset runs
/// between tests.
/// </summary>
public class SettingsTests : IDisposable
{
    /// <summary>Locale is static game state: the next test finds the language as a fresh process has it.</summary>
    public void Dispose()
    {
        Locale.currentLanguageHasBeenSet = false;
        Locale.PlayerLanguage = Application.systemLanguage;
    }

    [Fact]
    public void SwitchingLanguageInTheSettingsRelabelsEveryLabelHiddenOnesToo()
    {
        Fresh.Start();
        Boot.Build();
        // The label uses a legacy Text instead of the default TextMeshProUGUI, so the assertion on
        // Text.text covers the non-TM Localize path.
        Localize play = Label<Localize>("menu_play", typeof(Text));
        LocalizeTM tip = Label<LocalizeTM>("tutorial_dash_text");
        // Color.red is (1, 0, 0), which is why the expected string wraps the highlighted word in
        // color #FF0000.
        tip.additionalColor = Color.red;
        // The first state is not a "settings_" key, so the arrow shows the names verbatim; state 0
        // is "English".
        ArrowSettings language = Arrow(Menu(), 30, 0, "English", "Español", "Русский", "Français", "中文");
        Engine.Frame();
        Assert.Equal("<color=#FF0000>Dash</color> to dodge.", tip.GetText());
        // The label is hidden before the switch so the test checks that inactive labels are
        // relabeled too.
        play.gameObject.SetActive(false);

        // Moves the state from 0 to 1, which is "Español".
        language.RightArrowClicked();

        Assert.Equal("Jugar", play.GetComponent<Text>().text);
        Assert.Equal("Usa el <color=#FF0000>impulso</color> para esquivar.", tip.GetText());
        Assert.Equal("Español", language.GetComponent<LocalizeTM>().GetText());
        Assert.Equal("Campos Magnéticos", LocalizeBase.GetLocalizedString("world_laser"));
        // A key with no entry gives an empty string.
        Assert.Equal("", LocalizeBase.GetLocalizedString("no_such_key"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ArrowSettingsAreSavedByIdAppliedAndReadBackOnTheNextStart()
    {
        // The returned string carries the saved state into the restart at the second Fresh.Start.
        string data = Fresh.Start();
        Boot.Build();
        (ArrowSettings resolution, ArrowSettings vsync) = VideoSettings();
        Engine.Frame();
        // Resolution state 8 is "1920x1080", and vsync state 0 ("settings_on") gives a vSyncCount
        // of 1.
        Assert.Equal((1920, 1080, 1), (Screen.width, Screen.height, QualitySettings.vSyncCount));

        // Moves the state from 8 to 7 ("1680x1050"); the vsync arrow moves from 0 to 1
        // ("settings_off"), which sets vSyncCount to 0.
        resolution.LeftArrowClicked();
        vsync.RightArrowClicked();
        Assert.Equal((1680, 1050, 0), (Screen.width, Screen.height, QualitySettings.vSyncCount));
        // Each arrow saves its state index under "setting_" plus its id: id 0 stores 7 and id 5
        // stores 1.
        Assert.Equal((7, 1), (PlayerPrefs.GetInt("setting_0"), PlayerPrefs.GetInt("setting_5")));
        Application.Quit();

        // The new resolution arrow starts wired to state 8 again, so 1680x1050 can only come from
        // the saved value.
        Fresh.Start(data);
        Boot.Build();
        (_, vsync) = VideoSettings();
        Engine.Frame();
        Assert.Equal((1680, 1050, 0), (Screen.width, Screen.height, QualitySettings.vSyncCount));
        // The saved key "settings_off" is shown as its translation.
        Assert.Equal("Off", vsync.GetComponent<LocalizeTM>().GetText());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void RebindingAKeyBindsTheSentControlSavesItAndUpdatesThePromptsUntilReset()
    {
        Fresh.Start();
        InputActionAsset actions = Boot.Build().GetInputManager().GetPlayerInput().actions;
        // Binder 1 handles the "down" part of both movement actions; the asserts read bindings[2]
        // on each action.
        KeyBinder binder = Binder(1, "down", "Game/Movement", "Hub/Movement");
        UIShowKey prompt = Prompt();
        Engine.Frame();
        Assert.Equal(("S", "S"), (Shown(binder), Shown(prompt)));

        Rebind(binder, "<Keyboard>/k");

        Assert.Equal("<Keyboard>/k", actions.FindAction("Game/Movement").bindings[2].effectivePath);
        Assert.Equal("<Keyboard>/k", actions.FindAction("Hub/Movement").bindings[2].effectivePath);
        // The save key combines "rebind_", the device name and the binder id, and here it holds
        // the full control path.
        Assert.Equal("<Keyboard>/k", PlayerPrefs.GetString("rebind_Keyboard1"));
        Assert.Equal(("K", "K"), (Shown(binder), Shown(prompt)));
        // After the rebind finishes, the Menu input map is enabled again.
        Assert.True(AppController.Instance.GetInputManager().IsInputMapEnabled("Menu"));

        // The reset component is built by hand with its asset and binder list, so the reset also
        // refreshes this binder's text.
        ResetAllBindings reset = new GameObject("Reset").AddComponent<ResetAllBindings>();
        Engine.Wire(reset, "inputActions", actions);
        Engine.Wire(reset, "keyBinders", new List<KeyBinder> { binder });
        reset.ResetBindings();
        Engine.Frame();

        Assert.Equal("<Keyboard>/s", actions.FindAction("Hub/Movement").bindings[2].effectivePath);
        Assert.Equal("<Keyboard>/s", PlayerPrefs.GetString("rebind_Keyboard1"));
        Assert.Equal(("S", "S"), (Shown(binder), Shown(prompt)));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ARebindToAMouseButtonOrToAKeyAnotherActionUsesLeavesTheOldBinding()
    {
        Fresh.Start();
        InputActionAsset actions = Boot.Build().GetInputManager().GetPlayerInput().actions;
        KeyBinder binder = Binder(1, "down", "Game/Movement");
        Engine.Frame();

        binder.StartRebinding();
        Engine.Run(0.2f);
        // This binder leaves acceptMouseInput unset, unlike the attack binder in the next test, so
        // the mouse click is refused and rebinding stays open.
        Assert.False(Engine.Input.SendControl("<Mouse>/leftButton"));
        // Rebinding is still open, so Rebind skips StartRebinding and sends the key straight away.
        Rebind(binder, "<Keyboard>/e");

        // E is already used by another action, so the attempt is logged and the saved value and
        // shown text stay "S".
        Assert.Contains("Log: Duplicate binding found <Keyboard>/e", Engine.Logs);
        Assert.Equal("<Keyboard>/s", actions.FindAction("Game/Movement").bindings[2].effectivePath);
        Assert.Equal("<Keyboard>/s", PlayerPrefs.GetString("rebind_Keyboard1"));
        Assert.Equal("S", Shown(binder));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SavedRebindsAreAppliedOnTheNextStartWithMouseButtonsOnTheMouse()
    {
        string data = Fresh.Start();
        Boot.Build().GetInputManager();
        Rebind(Binder(2, "", "Game/Dash"), "<Keyboard>/k");
        // Engine.Wire returns the component, so the wired binder can be passed on directly.
        Rebind(Engine.Wire(Binder(3, "", "Game/Attack"), "acceptMouseInput", true), "<Mouse>/middleButton");
        // In these saves the device prefix is dropped, unlike the full path saved for binder 1 in
        // the earlier tests.
        Assert.Equal(("k", "middleButton"), (PlayerPrefs.GetString("rebind_Keyboard2"), PlayerPrefs.GetString("rebind_Keyboard3")));
        Application.Quit();

        Fresh.Start(data);
        InputActionAsset actions = Boot.Build().GetInputManager().GetPlayerInput().actions;
        KeyBinder dash = Binder(2, "", "Game/Dash");
        KeyBinder attack = Binder(3, "", "Game/Attack");
        Engine.Frame();

        Assert.Equal("<Keyboard>/k", actions.FindAction("Game/Dash").bindings[0].effectivePath);
        Assert.Equal("<Mouse>/middleButton", actions.FindAction("Game/Attack").bindings[0].effectivePath);
        // Mouse buttons are shown by name, such as "Middle click" for middleButton.
        Assert.Equal(("K", "Middle click"), (Shown(dash), Shown(attack)));

        // A gamepad control under another keeps its whole path, saved and in the synced action.
        Engine.Input.UseDevice("Gamepad");
        Engine.Frame();
        Rebind(Binder(4, "", "Game/Interact", "Hub/Interact"), "<Gamepad>/dpad/up");
        // The save key takes the device in use, so the key is "rebind_Gamepad4".
        Assert.Equal("dpad/up", PlayerPrefs.GetString("rebind_Gamepad4"));
        Assert.Equal("<Gamepad>/dpad/up", actions.FindAction("Hub/Interact").bindings[1].effectivePath);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void GamepadInputSwitchesToControllerAndTheMouseSwitchesBack()
    {
        Fresh.Start();
        InputManager input = Boot.Build().GetInputManager();
        List<InputType> changes = new List<InputType>();
        // Records each input-type change so their order can be checked.
        AppController.Instance.GetEventManager().Subscribe<OnInputChanged>(e => changes.Add(e.NewInputType));
        Engine.Frame();

        Engine.Input.UseDevice("Gamepad");
        Engine.Frame();
        Assert.True(input.UsingController());
        Assert.Equal("Gamepad", input.GetPlayerInput().currentControlScheme);

        Engine.Input.Key(KeyCode.Mouse0, true);
        Engine.Run(0.1f);
        Assert.False(input.UsingController());
        // Exactly two changes are recorded, in order: Controller, then MouseKeyboard.
        Assert.Equal(new[] { InputType.Controller, InputType.MouseKeyboard }, changes);

        // With only the Game map enabled, Game/Dash fires and Menu/Submit does not.
        input.SwitchInputMap("Game");
        Assert.True(Engine.Input.Press("Game/Dash"));
        Assert.False(Engine.Input.Press("Menu/Submit"));
        Assert.Empty(Engine.Exceptions);
    }

    private static T Label<T>(string key, Type text = null) where T : LocalizeBase
    {
        // When the key is null the GameObject is named "Label", and without a given text type it
        // gets a TextMeshProUGUI.
        T label = new GameObject(key ?? "Label", text ?? typeof(TextMeshProUGUI)).AddComponent<T>();
        label.localizationKey = key;
        return label;
    }

    private static SettingsMenu Menu() => new GameObject("Settings", typeof(CanvasGroup)).AddComponent<SettingsMenu>();

    private static ArrowSettings Arrow(SettingsMenu menu, int id, int state, params string[] states)
    {
        // The arrow sits on a LocalizeTM label with no key, and currentStateText points at that
        // same label, so GetComponent<LocalizeTM> reads the shown state.
        ArrowSettings arrow = Label<LocalizeTM>(null).gameObject.AddComponent<ArrowSettings>();
        Engine.Wire(arrow, "settings", menu);
        Engine.Wire(arrow, "id", id);
        Engine.Wire(arrow, "currentState", state);
        Engine.Wire(arrow, "states", states.ToList());
        // States are treated as localization keys only when they start with "settings_".
        Engine.Wire(arrow, "localized", states[0].StartsWith("settings_"));
        Engine.Wire(arrow, "currentStateText", arrow.GetComponent<LocalizeTM>());
        return arrow;
    }

    private static (ArrowSettings, ArrowSettings) VideoSettings()
    {
        SettingsMenu menu = Menu();
        // There are twelve sizes: index 8 is "1920x1080" and index 7 is "1680x1050".
        string[] sizes = { "640x480", "800x600", "1024x768", "1280x720", "1280x800", "1366x768", "1440x900", "1680x1050", "1920x1080", "1920x1200", "2560x1440", "3840x2160" };
        return (Arrow(menu, 0, 8, sizes), Arrow(menu, 5, 0, "settings_on", "settings_off"));
    }

    /// <summary>A controls row: the binder on a child of the row, built inactive so its fields are set before Awake.</summary>
    private static KeyBinder Binder(int id, string composite, params string[] actionNames)
    {
        InputActionAsset asset = AppController.Instance.GetInputManager().GetPlayerInput().actions;
        GameObject go = new GameObject("KeyBinder", typeof(TextMeshProUGUI));
        go.SetActive(false);
        go.transform.SetParent(new GameObject("Row").transform);
        KeyBinder binder = go.AddComponent<KeyBinder>();
        Engine.Wire(binder, "id", id);
        Engine.Wire(binder, "compositeBinding", composite);
        // References are made from the live player asset, so rebinds change the same actions the
        // asserts read.
        Engine.Wire(binder, "actions", actionNames.Select(a => InputActionReference.Create(asset.FindAction(a))).ToList());
        // The name text is on the binder's own GameObject, which is what Shown reads.
        Engine.Wire(binder, "bindingDisplayNameText", go.AddComponent<LocalizeTM>());
        Engine.Wire(binder, "startRebindObject", new GameObject("Rebind", typeof(Button)));
        Engine.Wire(binder, "waitingForInputObject", new GameObject("Waiting"));
        // Activating the object runs Awake with all fields already wired.
        go.SetActive(true);
        return binder;
    }

    private static UIShowKey Prompt()
    {
        UIShowKey prompt = new GameObject("Prompt", typeof(CanvasGroup), typeof(TextMeshProUGUI)).AddComponent<UIShowKey>();
        // MoveDown makes the prompt show the key bound to moving down, "S" at first.
        Engine.Wire(prompt, "interaction", InputInteraction.MoveDown);
        Engine.Wire(prompt, "canvas", prompt.GetComponent<CanvasGroup>());
        Engine.Wire(prompt, "keyUItext", prompt.GetComponent<TextMeshProUGUI>());
        Engine.Wire(prompt, "textImage", new GameObject("KeyImage", typeof(Image)).GetComponent<Image>());
        Engine.Wire(prompt, "controllerImage", new GameObject("PadImage", typeof(Image)).GetComponent<Image>());
        return prompt;
    }

    private static void Rebind(KeyBinder binder, string control)
    {
        // Skips StartRebinding when a rebind is already waiting, as after the refused mouse click.
        if (!Engine.Input.Rebinding)
        {
            binder.StartRebinding();
            Engine.Run(0.2f);
        }
        // The send must be accepted, and then simulated time runs on so the rebind completes
        // before the caller asserts.
        Assert.True(Engine.Input.SendControl(control));
        Engine.Run(0.6f);
    }

    private static string Shown(KeyBinder binder) => binder.GetComponent<LocalizeTM>().GetText();

    private static string Shown(UIShowKey prompt) => prompt.GetComponent<TextMeshProUGUI>().text;
}
