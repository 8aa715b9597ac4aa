/*
 * Drives the hub scene's UI: a 3D carousel that moves a lab camera between waypoints, the screens
 * opened from it, and the pause and settings overlays. Awake claims the static Instance and
 * listens for input-map and input-device changes. The input action handlers are attached and
 * detached only in OnInputMapSwitched, so Hub map actions (pause, interact, left, right) act while
 * Hub is active and Menu map actions (close, cancel) act while Menu is active. Every button
 * handler checks the shared currentHubScreen and pauseEnabled before acting. Opening a screen
 * switches to the Menu map, and closing it switches back to Hub.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Dorradex.Managers
{
  public class HubUIManager : MonoBehaviour
  {
    public static HubUIManager Instance;
    private IEventBus eventBus;
    private InputManager inputManager;
    /// <summary>
    /// The screen shown now. Its enum value indexes hubScreens through GetScreenFromType, and
    /// MainMenu means the carousel has control.
    /// </summary>
    private HubScreen currentHubScreen;
    [SerializeField]
    private LabCamera labCamera;
    [SerializeField]
    private List<UIScreen> hubScreens;
    [Header("3D Menu")]
    [SerializeField]
    private Localization.LocalizeTM menuTitle;
    /// <summary>
    /// The carousel index in focus. It starts at the inspector value, MoveThrough3DMenu changes it
    /// and OpenScreen reads it.
    /// </summary>
    [SerializeField]
    private int initialScreenId;
    [SerializeField]
    private List<CarouselElement> carousel;
    [Header("SCREENS")]
    [SerializeField]
    private HubUICharacterSelection hubUICharacterSelection;
    [SerializeField]
    private DnaUnlocksMenu unlocksMenu;
    [SerializeField]
    private ChallengeUnlocksMenu challengeMenu;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [Header("PAUSE")]
    [SerializeField]
    private CanvasGroup pauseCanvas;
    [SerializeField]
    private GameObject pauseFirstElement;
    /// <summary>
    /// True while the pause overlay is shown. PauseButton and CloseButton branch on it.
    /// </summary>
    private bool pauseEnabled;
    [Header("SETTINGS")]
    [SerializeField]
    private SettingsMenu settings;
    [SerializeField]
    private CanvasGroup settingsCanvas;
    [SerializeField]
    private CanvasGroup settings2Canvas;
    [SerializeField]
    private GameObject settingsFirstElement;

    private void Awake()
    {
      // A second instance destroys its own GameObject and skips subscribing, which leaves the
      // first one as Instance.
      if (HubUIManager.Instance != null && HubUIManager.Instance != this)
      {
        Object.Destroy(this.gameObject);
      }
      else
      {
        HubUIManager.Instance = this;
        this.inputManager = AppController.Instance.GetInputManager();
        this.eventBus = AppController.Instance.GetEventManager();
        this.eventBus.Subscribe<OnInputMapSwitched>(this.OnInputMapSwitched);
        this.eventBus.Subscribe<OnInputChanged>(this.OnInputChanged);
      }
    }

    private void Start()
    {
      // Start runs after Awake, so inputManager and the event subscriptions are already set. The
      // camera and title begin on the carousel entry at initialScreenId.
      this.inputManager.SwitchInputMap("Hub", true);
      this.labCamera.SetNewWaypoint(this.carousel[this.initialScreenId].waypoint);
      this.menuTitle.SetLocalizationKey(this.carousel[this.initialScreenId].nameKey);
    }

    private void OnDestroy()
    {
      // Removes every handler OnInputMapSwitched may have attached on both maps, whichever map is
      // active. Removing a delegate that is not attached does nothing.
      this.inputManager.GetInputMap("Hub").FindAction("Pause", false).performed -= this.PauseButton;
      this.inputManager.GetInputMap("Hub").FindAction("Interact", false).performed -= this.InteractButton;
      this.inputManager.GetInputMap("Hub").FindAction("GoToLeft", false).started -= this.GoToLeft;
      this.inputManager.GetInputMap("Hub").FindAction("GoToRight", false).started -= this.GoToRight;
      this.inputManager.GetInputMap("Menu").FindAction("Close", false).performed -= this.PauseButton;
      this.inputManager.GetInputMap("Menu").FindAction("Cancel", false).performed -= this.CloseButton;
      this.eventBus.Unsubscribe<OnInputMapSwitched>(this.OnInputMapSwitched);
      this.eventBus.Unsubscribe<OnInputChanged>(this.OnInputChanged);
    }

    public void OpenScreen()
    {
      // The outgoing screen, MainMenu when called from the carousel, fades out over 0.3 s while
      // the focused carousel entry's screen fades in.
      this.GetScreenFromType(this.currentHubScreen).DisableScreen(0.3f);
      this.currentHubScreen = this.carousel[this.initialScreenId].screen;
      this.GetScreenFromType(this.currentHubScreen).EnableScreen(0.3f);
      AppController.Instance.GetInputManager().SwitchInputMap("Menu", true);
    }

    public void CloseScreen()
    {
      // Inside the character selection's variant view, one close only steps back out of that view
      // and keeps the current screen and input map.
      if (this.hubUICharacterSelection.IsInVariantScreen())
      {
        this.hubUICharacterSelection.CloseVariantScreen();
      }
      else
      {
        AppController.Instance.GetInputManager().SwitchInputMap("Hub", true);
        this.GetScreenFromType(this.currentHubScreen).DisableScreen(0.3f);
        this.currentHubScreen = HubScreen.MainMenu;
        this.GetScreenFromType(this.currentHubScreen).EnableScreen(0.3f);
      }
    }

    private void PauseButton(InputAction.CallbackContext obj)
    {
      // This handler is bound to both the Hub Pause and the Menu Close actions. On the main menu
      // it toggles pause, but it will not unpause while settings are open. On any other screen it
      // closes that screen only when input is not from a controller.
      if (obj.performed && this.currentHubScreen == HubScreen.MainMenu)
      {
        if (this.pauseEnabled)
        {
          if (!this.settings.IsEnabled())
            this.DisablePause();
        }
        else
          this.EnablePause();
      }
      else
      {
        if (!obj.performed || this.currentHubScreen == HubScreen.MainMenu || this.inputManager.UsingController())
          return;
        this.CloseScreen();
      }
    }

    private void CloseButton(InputAction.CallbackContext obj)
    {
      if (!obj.performed)
        return;
      // Cancel steps back one layer at a time: settings first, then the pause overlay, then the
      // open screen. On the main menu with no pause open it does nothing.
      if (this.pauseEnabled)
      {
        if (this.settings.IsEnabled())
          this.CloseSettings();
        else
          this.DisablePause();
      }
      else
      {
        if (!obj.performed || this.currentHubScreen == HubScreen.MainMenu)
          return;
        this.CloseScreen();
      }
    }

    private void EnablePause()
    {
      this.pauseEnabled = true;
      // Raycasts are blocked only for mouse input. A controller gets focus on the pause menu's
      // first element instead.
      this.canvasGroup.blocksRaycasts = !AppController.Instance.GetInputManager().UsingController();
      AppController.Instance.FadeScreen(this.pauseCanvas, 1f, 0.2f);
      AppController.Instance.GetEventManager().Publish<OnGamePaused>(new OnGamePaused());
      if (!this.inputManager.UsingController())
        return;
      this.inputManager.GetEventSystem().SetSelectedGameObject(this.pauseFirstElement);
    }

    public void DisablePause()
    {
      this.pauseEnabled = false;
      AppController.Instance.FadeScreen(this.pauseCanvas, 0.0f, 0.2f);
      AppController.Instance.GetEventManager().Publish<OnGameUnpaused>(new OnGameUnpaused());
      // Clearing the selection drops controller focus from pause elements that are fading out.
      this.inputManager.GetEventSystem().SetSelectedGameObject(null);
    }

    public void OpenSettings()
    {
      AppController.Instance.FadeScreen(this.settingsCanvas, 1f, 0.2f);
      AppController.Instance.FadeScreen(this.settings2Canvas, 1f, 0.2f);
      // Focus is set after the fades begin, so a controller can navigate settings at once.
      this.settings.Enable();
      if (!this.inputManager.UsingController())
        return;
      this.inputManager.GetEventSystem().SetSelectedGameObject(this.settingsFirstElement);
    }

    public void CloseSettings()
    {
      AppController.Instance.FadeScreen(this.settingsCanvas, 0.0f, 0.2f);
      AppController.Instance.FadeScreen(this.settings2Canvas, 0.0f, 0.2f);
      this.settings.Disable();
      if (!this.inputManager.UsingController())
        return;
      // Focus returns to the pause menu, because settings are reached from the pause overlay and
      // pause stays open after settings close.
      this.inputManager.GetEventSystem().SetSelectedGameObject(this.pauseFirstElement);
    }

    public void GoToMainMenu()
    {
      // Leaves the hub by loading the Logo scene.
      AppController.Instance.Load(Scene.Logo, false);
    }

    private void OnInputMapSwitched(OnInputMapSwitched eventData)
    {
      // Each branch removes the other map's handlers and attaches its own, so only the active
      // map's actions reach this class. Any other map name removes them all.
      if (eventData.NewInputMap == "Hub")
      {
        this.inputManager.GetInputMap("Menu").FindAction("Close", false).performed -= this.PauseButton;
        this.inputManager.GetInputMap("Menu").FindAction("Cancel", false).performed -= this.CloseButton;
        this.inputManager.GetInputMap("Hub").FindAction("Pause", false).performed += this.PauseButton;
        this.inputManager.GetInputMap("Hub").FindAction("GoToLeft", false).started += this.GoToLeft;
        this.inputManager.GetInputMap("Hub").FindAction("GoToRight", false).started += this.GoToRight;
        this.inputManager.GetInputMap("Hub").FindAction("Interact", false).performed += this.InteractButton;
      }
      else if (eventData.NewInputMap == "Menu")
      {
        this.inputManager.GetInputMap("Menu").FindAction("Close", false).performed += this.PauseButton;
        this.inputManager.GetInputMap("Menu").FindAction("Cancel", false).performed += this.CloseButton;
        this.inputManager.GetInputMap("Hub").FindAction("Pause", false).performed -= this.PauseButton;
        this.inputManager.GetInputMap("Hub").FindAction("Interact", false).performed -= this.InteractButton;
        this.inputManager.GetInputMap("Hub").FindAction("GoToLeft", false).started -= this.GoToLeft;
        this.inputManager.GetInputMap("Hub").FindAction("GoToRight", false).started -= this.GoToRight;
      }
      else
      {
        this.inputManager.GetInputMap("Menu").FindAction("Close", false).performed -= this.PauseButton;
        this.inputManager.GetInputMap("Menu").FindAction("Cancel", false).performed -= this.CloseButton;
        this.inputManager.GetInputMap("Hub").FindAction("Pause", false).performed -= this.PauseButton;
        this.inputManager.GetInputMap("Hub").FindAction("Interact", false).performed -= this.InteractButton;
        this.inputManager.GetInputMap("Hub").FindAction("GoToLeft", false).started -= this.GoToLeft;
        this.inputManager.GetInputMap("Hub").FindAction("GoToRight", false).started -= this.GoToRight;
      }
    }

    private void OnInputChanged(OnInputChanged eventData)
    {
      // Mouse clicks reach the main canvas only when the new input is not a controller.
      this.canvasGroup.blocksRaycasts = !eventData.IsController();
      // While settings are open, controller focus moves to settingsFirstElement.
      if (this.settings.IsEnabled())
      {
        if (!this.inputManager.UsingController())
          return;
        this.inputManager.GetEventSystem().SetSelectedGameObject(this.settingsFirstElement);
      }
      else
      {
        // Only these three screens move focus to their first element when the device changes.
        // MainMenu and other screens keep the current selection.
        switch (this.currentHubScreen)
        {
          case HubScreen.Character:
            this.hubUICharacterSelection.SelectFirstElement();
            break;
          case HubScreen.Unlocks:
            this.unlocksMenu.SelectFirstElement();
            break;
          case HubScreen.Challenges:
            this.challengeMenu.SelectFirstElement();
            break;
        }
      }
    }

    private void MoveThrough3DMenu(int num)
    {
      // The index wraps in both directions. With 4 entries, index 3 plus 1 gives 4, which is above
      // 3 and becomes 0; index 0 minus 1 gives -1, which becomes 3.
      this.initialScreenId += num;
      if (this.initialScreenId > this.carousel.Count - 1)
        this.initialScreenId = 0;
      if (this.initialScreenId < 0)
        this.initialScreenId = this.carousel.Count - 1;
      this.labCamera.SetNewWaypoint(this.carousel[this.initialScreenId].waypoint);
      this.menuTitle.SetLocalizationKey(this.carousel[this.initialScreenId].nameKey);
    }

    private void InteractButton(InputAction.CallbackContext obj)
    {
      // Interact opens a screen only from the carousel. Once Menu is active this handler is
      // detached.
      if (!obj.performed || this.currentHubScreen != HubScreen.MainMenu)
        return;
      this.OpenScreen();
    }

    private void CloseMenuButton(InputAction.CallbackContext obj)
    {
      if (!obj.performed)
        return;
      this.CloseScreen();
    }

    private void GoToLeft(InputAction.CallbackContext obj)
    {
      // Reacts on started rather than performed, so the carousel moves as soon as the press
      // begins.
      if (!obj.started || this.currentHubScreen != HubScreen.MainMenu)
        return;
      this.MoveThrough3DMenu(-1);
    }

    private void GoToRight(InputAction.CallbackContext obj)
    {
      if (!obj.started || this.currentHubScreen != HubScreen.MainMenu)
        return;
      this.MoveThrough3DMenu(1);
    }

    public HubUICharacterSelection GetUICharacterSelection()
    {
      return this.hubUICharacterSelection;
    }

    public DnaUnlocksMenu GetDnaUnlocksMenu()
    {
      return this.unlocksMenu;
    }

    public ChallengeUnlocksMenu GetChallengeUnlockMenu()
    {
      return this.challengeMenu;
    }

    private UIScreen GetScreenFromType(HubScreen screen)
    {
      // Casts the enum to an index, so each HubScreen value needs a matching entry at that
      // position in hubScreens.
      return this.hubScreens[(int) screen];
    }
  }
}
