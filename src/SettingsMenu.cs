/*
 * Owns the settings panel: it fades between four tab canvases, tracks which tab is shown, and
 * turns a numeric setting id plus a step index into an engine, audio, input or language change,
 * saving the index in PlayerPrefs under "setting_" plus the id. ArrowSettings call
 * ActivateSettingByValue when they apply, and they listen for the OnVideoSettingsClosed event
 * published here whenever the video canvas fades out. The video handlers share width, height,
 * screenMode and fps, so each Screen.SetResolution call combines the newest value with whatever
 * the other handlers last stored. Bus events for key rebinding and device changes set button
 * interactivity and UI focus.
 */
using UnityEngine;
using UnityEngine.UI;
using Dorradex.Managers;
using System.Collections.Generic;
using MoreMountains.Tools;
using Localization;

public class SettingsMenu : MonoBehaviour
{
    private InputManager inputManager;

    [Header("CANVAS GROUPS")]
    [SerializeField] CanvasGroup videoCanvas;
    [SerializeField] CanvasGroup audioCanvas;
    [SerializeField] CanvasGroup controlsCanvas;
    [SerializeField] CanvasGroup accessibilityCanvas;

    /// <summary>
    /// The panel's own CanvasGroup, fetched in Awake; its alpha is what IsEnabled checks.
    /// </summary>
    private CanvasGroup settingsCanvas;

    public enum SettingsScreen { Video, Audio, Controls, Accessibility, No_screen }
    /// <summary>
    /// Set by each ChangeTo method and reset by Disable; it gates the rebind handler and decides
    /// which tab button gets controller focus.
    /// </summary>
    private SettingsScreen currentScreen = SettingsScreen.No_screen;

    [Header("BUTTONS")]
    [SerializeField] private Button videoButton;
    [SerializeField] private Button audioButton;
    [SerializeField] private Button controlsButton;
    [SerializeField] private Button accessibilityButton;

    [Header("VIDEO")]
    [SerializeField] private List<ArrowSettings> videoSettingList;
    /// <summary>
    /// Shared by the video handlers below; until ChangeResolution runs, width and height hold 0,
    /// and screenMode holds the enum's default value, ExclusiveFullScreen.
    /// </summary>
    private int height;
    private int width;
    private int fps;
    private FullScreenMode screenMode;

    [Header("CONTROLS")]
    [SerializeField] private List<KeyBinder> keybinders;

    void Awake()
    {
        // Resolved in Awake so it is ready when ArrowSettings.Start calls ActivateSettingByValue,
        // because Awake runs before Start.
        inputManager = AppController.Instance.GetInputManager();
        settingsCanvas = GetComponent<CanvasGroup>();

        AppController.Instance.GetEventManager().Subscribe<OnKeyRebindStarted>(OnKeyRebindStarted);
        AppController.Instance.GetEventManager().Subscribe<OnKeyRebinded>(OnKeyRebinded);
        AppController.Instance.GetEventManager().Subscribe<OnInputChanged>(OnInputChanged);
    }
    void OnDestroy()
    {
        AppController.Instance.GetEventManager().Unsubscribe<OnKeyRebindStarted>(OnKeyRebindStarted);
        AppController.Instance.GetEventManager().Unsubscribe<OnKeyRebinded>(OnKeyRebinded);
        AppController.Instance.GetEventManager().Unsubscribe <OnInputChanged>(OnInputChanged);
    }

    /// <summary>
    /// Opening lands on the video tab and focuses its button, so controller navigation has a
    /// starting point.
    /// </summary>
    public void Enable()
    {
        ChangeToVideo();
        inputManager.GetEventSystem().SetSelectedGameObject(videoButton.gameObject);
    }
    public void Disable()
    {
        inputManager.GetEventSystem().SetSelectedGameObject(null);
        // Passing null fades all four tab canvases out.
        ChangeToScreen(null);
        currentScreen = SettingsScreen.No_screen;
        AppController.Instance.GetEventManager().Publish(new OnVideoSettingsClosed());
    }

    public bool IsEnabled()
    {
        // Any alpha above zero counts as open.
        return settingsCanvas.alpha > 0;
    }

    public bool IsInScreen(SettingsScreen screen)
    {
        return currentScreen == screen;
    }

    public void ChangeToVideo()
    {
        ChangeToScreen(videoCanvas);
        currentScreen = SettingsScreen.Video;
        // Only this tab announces that it has opened, to pair with the closed event that
        // ChangeToScreen sends when the video tab is left.
        AppController.Instance.GetEventManager().Publish(new OnVideoSettingsOpened());
    }
    public void ChangeToAudio()
    {
        ChangeToScreen(audioCanvas);
        currentScreen = SettingsScreen.Audio;
    }
    public void ChangeToControls()
    {
        ChangeToScreen(controlsCanvas);
        currentScreen = SettingsScreen.Controls;
    }
    public void ChangeToAccessibility()
    {
        ChangeToScreen(accessibilityCanvas);
        currentScreen = SettingsScreen.Accessibility;
    }

    /// <summary>
    /// Fades the given canvas in and each of the others out; a null argument fades all of them out.
    /// Every call that does not target the video canvas also publishes OnVideoSettingsClosed.
    /// Switching to Audio, Controls or Accessibility, or calling Disable, therefore makes
    /// ArrowSettings with autoSave off revert to their saved index.
    /// </summary>
    void ChangeToScreen(CanvasGroup newScreen)
    {
        if(newScreen != null)
        {
            AppController.Instance.FadeScreen(newScreen, 1f);
        }

        if (newScreen != videoCanvas)
        {
            AppController.Instance.FadeScreen(videoCanvas, 0);
            AppController.Instance.GetEventManager().Publish(new OnVideoSettingsClosed());
        }
        if (newScreen != audioCanvas)
        {
            AppController.Instance.FadeScreen(audioCanvas, 0);
        }
        if (newScreen != controlsCanvas)
        {
            AppController.Instance.FadeScreen(controlsCanvas, 0);
        }
        if (newScreen != accessibilityCanvas)
        {
            AppController.Instance.FadeScreen(accessibilityCanvas, 0);
        }
    }

    public void ActivateSettingByValue(int settingId, int newValue)
    {
        // Saving happens before the switch, so an id with no case, such as 6 or 13, is still
        // stored but changes nothing.
        PlayerPrefs.SetInt("setting_" + settingId.ToString(), newValue);

        // Ids are grouped by tens: 0–5 video, 10–12 audio, 20 mouse, and 30–31 language and
        // controller. The int value converts implicitly to float for the volume and mouse
        // handlers.
        switch(settingId)
        {
            case 0:
                ChangeResolution(newValue);
                break;
            case 1:
                ChangeScreenMode(newValue);
                break;
            case 2:
                ChangeRefreshRate(newValue);
                break;
            case 3:
                ChangeGraphics(newValue);
                break;
            case 4:
                ChangeAntialiasing(newValue);
                break;
            case 5:
                ChangeVSync(newValue);
                break;
            case 10:
                ChangeGeneralVolume(newValue);
                break;
            case 11:
                ChangeMusicVolume(newValue);
                break;
            case 12:
                ChangeSFXVolume(newValue);
                break;
            case 20:
                ChangeMouseSensibility(newValue);
                break;
            case 30:
                ChangeLanguage(newValue);
                break;
            case 31:
                ChangePreferedController(newValue);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Maps the list index to a width and height; an index outside 0–11 keeps the previous size.
    /// The call uses the stored screenMode, so index 8 in Windowed mode gives a 1920×1080 window.
    /// </summary>
    void ChangeResolution(int newResolution)
    {
        switch(newResolution)
        {
            case 0:
                width = 640;
                height = 480;
                break;
            case 1:
                width = 800;
                height = 600;
                break;
            case 2:
                width = 1024;
                height = 768;
                break;
            case 3:
                width = 1280;
                height = 720;
                break;
            case 4:
                width = 1280;
                height = 800;
                break;
            case 5:
                width = 1366;
                height = 768;
                break;
            case 6:
                width = 1440;
                height = 900;
                break;
            case 7:
                width = 1680;
                height = 1050;
                break;
            case 8:
                width = 1920;
                height = 1080;
                break;
            case 9:
                width = 1920;
                height = 1200;
                break;
            case 10:
                width = 2560;
                height = 1440;
                break;
            case 11:
                width = 3840;
                height = 2160;
                break;
            default:
                break;
        }
        Screen.SetResolution(width, height, screenMode);
    }
    /// <summary>
    /// Index 0 stores 60 and passes it as the refresh rate; index 1 stores 0, which selects the
    /// overload without a refresh rate. Other indexes keep the last fps and reapply it.
    /// </summary>
    void ChangeRefreshRate(int newState)
    {
        switch(newState)
        {
            case 0:
                fps = 60;
                break;
            case 1:
                fps = 0;
                break;
            default:
                break;
        }
        if(fps > 0)
        {
            Screen.SetResolution(width, height, screenMode, fps);
        }
        else
        {
            Screen.SetResolution(width, height, screenMode);
        }
    }
    /// <summary>
    /// Indexes 0, 1 and 2 select exclusive fullscreen, a fullscreen window and windowed mode; the
    /// size comes from the last ChangeResolution call.
    /// </summary>
    void ChangeScreenMode(int newState)
    {
        switch(newState)
        {
            case 0:
                screenMode = FullScreenMode.ExclusiveFullScreen;
                break;
            case 1:
                screenMode = FullScreenMode.FullScreenWindow;
                break;
            case 2:
                screenMode = FullScreenMode.Windowed;
                break;
            default:
                break;
        }
        Screen.SetResolution(width, height, screenMode);
    }
    void ChangeGraphics(int newState)
    {
        // Only indexes 0–5 reach QualitySettings; the index is a position in the project's quality
        // level list.
        if(newState >= 0 && newState < 6)
        {
            QualitySettings.SetQualityLevel(newState);
        }
    }
    void ChangeAntialiasing(int newState)
    {
        // Values of 4 or more are ignored. Index 0 turns anti-aliasing off, and indexes 1–3 map to
        // 2, 4 and 8 samples.
        if(newState >= 0 && newState < 4)
        {
            QualitySettings.antiAliasing = newState == 0 ? 0 : 1 << newState;
        }
    }
    void ChangeVSync(int newState)
    {
        // Index 0 turns vertical sync on by waiting for every vertical blank; any other index sets
        // the count to 0, which turns it off.
        if(newState == 0)
        {
            QualitySettings.vSyncCount = 1;
        }
        else
        {
            QualitySettings.vSyncCount = 0;
        }
    }
    /// <summary>
    /// Applies each video arrow in list order. Only ChangeRefreshRate passes fps, so whether the
    /// final Screen.SetResolution call includes a refresh rate depends on which of ids 0–2 is
    /// applied last.
    /// </summary>
    public void ApplyVideoSettings()
    {
        foreach (ArrowSettings v in videoSettingList)
        {
            v.ApplySetting();
        }
    }

    void ChangeGeneralVolume(float newValue)
    {
        // Step values are scaled by 0.1, so step 10 gives a track volume of 1 and step 5 gives
        // 0.5.
        AppController.Instance.GetSoundtrackManager().SetTrackVolume(MMSoundManager.MMSoundManagerTracks.Master, newValue * 0.1f);
    }
    void ChangeMusicVolume(float newValue)
    {
        AppController.Instance.GetSoundtrackManager().SetTrackVolume(MMSoundManager.MMSoundManagerTracks.Music, newValue * 0.1f);
    }
    void ChangeSFXVolume(float newValue)
    {
        AppController.Instance.GetSoundtrackManager().SetTrackVolume(MMSoundManager.MMSoundManagerTracks.Sfx, newValue * 0.1f);
    }
    /// <summary>
    /// Scaled like the volumes: step 10 gives the full cursor speed of 1000 (InputManager's
    /// default), step 7 gives 700.
    /// </summary>
    void ChangeMouseSensibility(float newValue)
    {
        inputManager.SetCursorSpeed(newValue * 100f);
    }
    void ChangeLanguage(int newValue)
    {
        // Indexes 0–4 follow the order English, Spanish, Russian, French, Chinese; any other value
        // leaves the language unchanged.
        switch(newValue)
        {
            case 0:
                LocalizeBase.SetCurrentLanguage(SystemLanguage.English);
                break;
            case 1:
                LocalizeBase.SetCurrentLanguage(SystemLanguage.Spanish);
                break;
            case 2:
                LocalizeBase.SetCurrentLanguage(SystemLanguage.Russian);
                break;
            case 3:
                LocalizeBase.SetCurrentLanguage(SystemLanguage.French);
                break;
            case 4:
                LocalizeBase.SetCurrentLanguage(SystemLanguage.Chinese);
                break;
            default:
                break;
        }
    }
    void ChangePreferedController(int newValue)
    {
        // Indexes 0–2 choose the Xbox, PS4 or Switch controller type; other values do nothing.
        switch(newValue)
        {
            case 0:
                inputManager.SetPreferedController(ControllerType.XBOX);
                break;
            case 1:
                inputManager.SetPreferedController(ControllerType.PS4);
                break;
            case 2:
                inputManager.SetPreferedController(ControllerType.Switch);
                break;
            default:
                break;
        }
    }

    #region OnEvents
    void OnKeyRebindStarted(OnKeyRebindStarted eventData)
    {
        // Locks every key binder button while a rebind is in progress, so no other binder can be
        // clicked meanwhile.
        for (int i = 0; i < keybinders.Count; i++)
        {
            keybinders[i].GetButton().interactable = false;
        }
    }
    void OnKeyRebinded(OnKeyRebinded eventData)
    {
        // Buttons are unlocked only when the panel is open on the Controls tab; otherwise they
        // stay locked. With a controller, focus returns to the Controls tab button.
        if (IsEnabled() && currentScreen == SettingsScreen.Controls)
        {
            for (int i = 0; i < keybinders.Count; i++)
            {
                keybinders[i].GetButton().interactable = true;
            }
            if (inputManager.UsingController())
            {
                inputManager.GetEventSystem().SetSelectedGameObject(controlsButton.gameObject);
            }
        }
    }
    void OnInputChanged(OnInputChanged eventData)
    {
        if (IsEnabled())
        {
            // With a controller, focus goes to the current tab's button, or to the video button
            // when no tab is shown; with mouse input, the selection is cleared.
            if (eventData.IsController())
            {
                switch (currentScreen)
                {
                    case SettingsScreen.Video:
                        inputManager.GetEventSystem().SetSelectedGameObject(videoButton.gameObject);
                        break;
                    case SettingsScreen.Audio:
                        inputManager.GetEventSystem().SetSelectedGameObject(audioButton.gameObject);
                        break;
                    case SettingsScreen.Controls:
                        inputManager.GetEventSystem().SetSelectedGameObject(controlsButton.gameObject);
                        break;
                    case SettingsScreen.Accessibility:
                        inputManager.GetEventSystem().SetSelectedGameObject(accessibilityButton.gameObject);
                        break;
                    case SettingsScreen.No_screen:
                        inputManager.GetEventSystem().SetSelectedGameObject(videoButton.gameObject);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                inputManager.GetEventSystem().SetSelectedGameObject(null);
            }
        }
    }
    #endregion
}
