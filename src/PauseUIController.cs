/*
 * Drives the in-game pause menu: Enable fades the menu in, switches to the menu cursor and opens
 * one of four tabs, and Disable reverses all of that and publishes the unpause event. Every tab
 * switch goes through ChangeToScreen, which swaps the tab sprites, fades the old CanvasGroup out
 * and the new one in, and records them in currActiveCG and currentScreen. The actions that cycle
 * tabs are attached only while the Menu input map is active, as reported over the event bus. The
 * controller also reacts to switches between gamepad and mouse, and fills the General tab's
 * currency texts and inventory slots.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Dorradex.Managers;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

/// <summary>
/// Tabs of the pause menu; NO_SCREEN marks the menu as closed and matches no case in Enable's
/// switch or in the left/right cycling.
/// </summary>
public enum PauseScreen
{
    GENERAL,
    DNA,
    QUESTS,
    OPTIONS,
    NO_SCREEN
}
public class PauseUIController : MonoBehaviour
{
    // Event Bus
    private IEventBus eventBus;
    private InputManager inputManager;
    // Current Values
    private PauseScreen currentScreen = PauseScreen.NO_SCREEN;
    /// <summary>
    /// CanvasGroup of the tab now shown; it is set only when a non-null screen is opened and is
    /// faded out on the next switch.
    /// </summary>
    private CanvasGroup currActiveCG;
    /// <summary>
    /// The menu's own root CanvasGroup, taken from this GameObject in Awake; IsEnabled and
    /// OnInputChanged treat its alpha being exactly 1 as the menu being open.
    /// </summary>
    private CanvasGroup pauseMenu;
    [Header("CANVAS GROUPS")]
    [SerializeField] private CanvasGroup pauseGeneral;
    [SerializeField] private CanvasGroup pauseQuests;
    [SerializeField] private CanvasGroup pauseOptions;
    [SerializeField] private CanvasGroup pauseDNA;
    [Header("BUTTONS")]
    [SerializeField] private GameObject controllerIcons;
    [SerializeField] private Button generalButton;
    [SerializeField] private Button dnaButton;
    [SerializeField] private Button questsButton;
    [SerializeField] private Button optionsButton;
    /// <summary>
    /// Tab sprites: ChangeToScreen gives selectedButton to the tab passed in and normalButton to
    /// the other three.
    /// </summary>
    [SerializeField] private Sprite normalButton;
    [SerializeField] private Sprite selectedButton;
    [Header("GENERAL")]
    [SerializeField] private Button giveUp;
    [SerializeField] private TextMeshProUGUI cellsText;
    [SerializeField] private TextMeshProUGUI dnaText;
    [SerializeField] private TextMeshProUGUI virusText;
    /// <summary>
    /// A slot counts as free when its CanvasGroup alpha is exactly 0; see CreateItemInInventory.
    /// </summary>
    [SerializeField] private List<InventorySlot> inventorySlots;
    [SerializeField] private GameObject generalFirstElement;
    [SerializeField] private CharacterDataUI characterDataUI;
    [Header("CONTROLLERS")]
    [SerializeField] private DnaUIController dnaUI;
    [SerializeField] private SettingsMenu settingsUI;
    /// <summary>
    /// Fetches the managers and subscribes to the input events here; OnDestroy removes both
    /// subscriptions.
    /// </summary>
    private void Awake()
    {
        pauseMenu = GetComponent<CanvasGroup>();
        inputManager = AppController.Instance.GetInputManager();
        eventBus = AppController.Instance.GetEventManager();

        eventBus.Subscribe<OnInputChanged>(OnInputChanged);
        eventBus.Subscribe<OnInputMapSwitched>(OnInputMapSwitched);
    }
    private void Start()
    {
        characterDataUI.SetDataBasedOnCharacter(RunManager.Instance.GetActivePlayer().GetCharacterType());
    }
    private void OnDestroy()
    {
        // During shutdown the AppController may already be gone; returning early skips the
        // unsubscribes that would go through its managers.
        if (AppController.Instance == null)
            return;
        // Removing a handler that was never added is a no-op for C# events, so these run whether
        // or not the Menu map is active at this point.
        inputManager.GetInputMap("Menu").FindAction("Cancel").performed -= CloseButton;
        inputManager.GetInputMap("Menu").FindAction("Close").performed -= CloseButton;
        inputManager.GetInputMap("Menu").FindAction("PrimaryRight").performed -= ChangeToRightMenu;
        inputManager.GetInputMap("Menu").FindAction("PrimaryLeft").performed -= ChangeToLeftMenu;

        eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
        eventBus.Unsubscribe<OnInputMapSwitched>(OnInputMapSwitched);
    }
    public void Enable(PauseScreen screen)
    {
        // A player at zero or negative health cannot pause: nothing is faded, changed or
        // published.
        if (RunManager.Instance.GetActivePlayer().GetCurrentHealth() <= 0)
            return;
       AppController.Instance.FadeScreen(pauseMenu, 1f, 0.35f);
       inputManager.ChangeToMenuCursor();
        pauseMenu.interactable = true;

        // With a gamepad the tabs are switched through PrimaryLeft and PrimaryRight, so the tab
        // buttons are made non-interactable and the controller icons are shown.
        if (inputManager.UsingController())
        {
            controllerIcons.SetActive(true);
            DeactivateAllButtons();
        }
        // NO_SCREEN matches no case: the menu still fades in and OnGamePaused is still published,
        // but no tab opens.
        switch (screen)
        {
            case PauseScreen.GENERAL: 
                ChangeToGeneral(); 
                break;
            case PauseScreen.DNA: 
                ChangeToDNA(); 
                break;
            case PauseScreen.QUESTS: 
                ChangeToQuests(); 
                break;
            case PauseScreen.OPTIONS: 
                ChangeToOptions();
                break;
        }

        eventBus.Publish(new OnGamePaused());
    }
    public void Disable()
    {
        controllerIcons.SetActive(false);
        AppController.Instance.FadeScreen(pauseMenu, 0f, 0.35f);
        // Clears the EventSystem selection so no menu element stays selected while the game runs.
        inputManager.GetEventSystem().SetSelectedGameObject(null);
        inputManager.ChangeToGameCursor();
        pauseMenu.interactable = false;
        // Passing null fades out the current tab and resets all four tab sprites to normal, but
        // leaves currActiveCG pointing at the old group; currentScreen is reset below instead. If
        // a DNA piece is still pending, the call returns false and does none of this.
        ChangeToScreen(null, PauseScreen.NO_SCREEN, null);
        // Each sub-controller is disabled only when it reports itself enabled.
        if (dnaUI.IsEnabled())
            dnaUI.Disable();
        if (settingsUI.IsEnabled())
            settingsUI.Disable();

        currentScreen = PauseScreen.NO_SCREEN;

        eventBus.Publish(new OnGameUnpaused());
    }
    public void ChangeToGeneral()
    {
        // Currencies and the first selected element are updated only when the switch was allowed,
        // that is, when ChangeToScreen returned true.
        if (ChangeToScreen(pauseGeneral, PauseScreen.GENERAL, generalButton))
        {
            UpdateCurrencies();
            // Set First Button After Change
            if(AppController.Instance.GetInputManager().UsingController())
                inputManager.GetEventSystem().SetSelectedGameObject(generalFirstElement);
        }
    }
    public void ChangeToDNA()
    {
        ChangeToScreen(pauseDNA, PauseScreen.DNA, dnaButton);
    }
    /// <summary>
    /// The insight pop-up is turned off even when ChangeToScreen refuses the switch because a DNA
    /// piece is pending.
    /// </summary>
    public void ChangeToQuests()
    {
        ChangeToScreen(pauseQuests, PauseScreen.QUESTS, questsButton);
        // Disable Button If New Insight
        RunManager.Instance.GetUIManager().GetPopUpsUI().SetInsightPopUp(false);
    }
    public void ChangeToOptions()
    {
        ChangeToScreen(pauseOptions, PauseScreen.OPTIONS, optionsButton);
    }
    /// <summary>
    /// Switches tabs unless DnaManager reports a piece still to place, in which case only the DNA
    /// tab may be opened. For example, with a piece pending, PrimaryRight on DNA calls
    /// ChangeToQuests, this returns false and the menu stays on DNA; with no piece pending, every
    /// call returns true. The old group's sub-controller is disabled and its fade started before
    /// the new group is enabled and faded in.
    /// </summary>
    private bool ChangeToScreen(CanvasGroup newScreen, PauseScreen pauseScreen, Button button)
    {
        if(!DnaManager.Instance.HasPieceToPlace() || 
            (DnaManager.Instance.HasPieceToPlace() && pauseScreen == PauseScreen.DNA))
        {
            // Change Normal And Selected Screen
            generalButton.image.sprite = generalButton == button ? selectedButton : normalButton;
            dnaButton.image.sprite = dnaButton == button ? selectedButton : normalButton;
            questsButton.image.sprite = questsButton == button ? selectedButton : normalButton;
            optionsButton.image.sprite = optionsButton == button ? selectedButton : normalButton;
            // Disble Current Canvas Group
            if (currActiveCG != null)
            {
                // Only the DNA and Options tabs have sub-controllers that are enabled and disabled
                // alongside their fades.
                if (currActiveCG == pauseDNA)
                    dnaUI.Disable();
                if (currActiveCG == pauseOptions)
                    settingsUI.Disable();
                AppController.Instance.FadeScreen(currActiveCG, 0f);
                currActiveCG.interactable = false;
            }
            // Enable New Canvas Group
            if (newScreen != null)
            {
                if (newScreen == pauseDNA)
                    dnaUI.Enable();
                if (newScreen == pauseOptions)
                    settingsUI.Enable();
                AppController.Instance.FadeScreen(newScreen, 1f);
                currActiveCG = newScreen;
                // The left/right cycling reads currentScreen, so it changes together with
                // currActiveCG.
                currentScreen = pauseScreen;
            }
            return true;
        }
        return false;
    }
    private void CloseButton(InputAction.CallbackContext obj)
    {
    }
    /// <summary>
    /// Reads run DNA, cells and virus samples from the ProgressionManager and writes each into its
    /// text through MergeStrings, using the same pattern and colour arguments for all three. It
    /// runs every time a switch to the General tab succeeds.
    /// </summary>
    public void UpdateCurrencies()
    {
        ProgressionManager progressManager = AppController.Instance.GetProgressionManager();
        int runDNA = progressManager.GetRunDNA();
        int cells = (int)progressManager.GetCells();
        int virus = progressManager.GetVirusSamples();
        cellsText.text = "00000".MergeStrings(cells.ToString(), "FFFFFF");
        dnaText.text = "00000".MergeStrings(runDNA.ToString(), "FFFFFF");
        virusText.text = "00000".MergeStrings(virus.ToString(), "FFFFFF");
    }
    /// <summary>
    /// Uses the first slot whose CanvasGroup alpha is exactly 0; for example, with slot alphas 1,
    /// 1, 0, 0 the third slot gets the item. If every slot is visible, the item is not added and no
    /// pop-up is shown.
    /// </summary>
    public void CreateItemInInventory(QuestItemType item, string nameKey, Sprite image)
    {
        InventorySlot freeSlot = null;
        for (int i = 0; i < inventorySlots.Count; i++)
        {
            if(inventorySlots[i].GetCanvasGroup().alpha == 0)
            {
                freeSlot = inventorySlots[i];
                break;
            }
        }
        if(freeSlot != null)
        {
            freeSlot.CreateItem(item, nameKey, image);
            RunManager.Instance.GetUIManager().GetPopUpsUI().ChangeItemPopUp(image, nameKey, false);
        }
    }
    /// <summary>
    /// There is no break after a match, so every slot holding this item type is cleared. Each match
    /// raises its own removed pop-up, and because ChangeItemPopUp overwrites and restarts it, the
    /// last match is the one left on screen.
    /// </summary>
    public void RemoveItemInInventory(QuestItemType item)
    {
        for (int i = 0; i < inventorySlots.Count; i++)
        {
            if (inventorySlots[i].GetItem() == item)
            {
                inventorySlots[i].RemoveItem();
                RunManager.Instance.GetUIManager().GetPopUpsUI().ChangeItemPopUp(inventorySlots[i].GetImage().sprite, inventorySlots[i].GetTitle().localizationKey, true);
            }
        }
    }
    public void ContinueButton() 
    {
        Disable(); 
    }
    /// <summary>
    /// Disable runs first, so the menu is closed and OnGameUnpaused published before the player is
    /// killed or, in the tutorial, the Start scene is loaded.
    /// </summary>
    public void AbandonButton() 
    {
        // Disable Menu
        Disable();
        // Is Tutorial?
        if (!AppController.Instance.IsTutorial())
        {
            // Kill Player
            RunManager.Instance.GetActivePlayer().ForceKillPlayer();
        }
        else
        {
            // Load Start Scene
            AppController.Instance.Load(Scene.Start);
        }
    }
    public void ExitButton() { Application.Quit(); }
    private void ActivateAllButtons()
    {
        generalButton.interactable = true;
        dnaButton.interactable = true;
        questsButton.interactable = true;
        optionsButton.interactable = true;
    }
    private void DeactivateAllButtons()
    {
        generalButton.interactable = false;
        dnaButton.interactable = false;
        questsButton.interactable = false;
        optionsButton.interactable = false;
    }
    /// <summary>
    /// Cycles tabs forward, General to DNA to Quests to Options and back to General. It ignores the
    /// callback unless the action phase is performed, and does nothing while currentScreen is
    /// NO_SCREEN.
    /// </summary>
    private void ChangeToRightMenu(InputAction.CallbackContext obj)
    {
        if (!obj.performed)
            return;
        switch (currentScreen)
        {
            case PauseScreen.GENERAL:
                ChangeToDNA();
                break;
            case PauseScreen.DNA:
                ChangeToQuests();
                break;
            case PauseScreen.QUESTS:
                ChangeToOptions();
                break;
            case PauseScreen.OPTIONS:
                ChangeToGeneral();
                break;
        }
    }
    /// <summary>
    /// Mirror of ChangeToRightMenu: each tab steps to the one before it, so General wraps round to
    /// Options.
    /// </summary>
    private void ChangeToLeftMenu(InputAction.CallbackContext obj)
    {
        if (!obj.performed)
            return;
        switch (currentScreen)
        {
            case PauseScreen.GENERAL:
                ChangeToOptions();
                break;
            case PauseScreen.DNA:
                ChangeToGeneral();
                break;
            case PauseScreen.QUESTS:
                ChangeToDNA();
                break;
            case PauseScreen.OPTIONS:
                ChangeToQuests();
                break;
        }
    }
    /// <summary>
    /// Handles the gamepad/mouse switch only while the menu is fully open; during a fade the alpha
    /// is below 1 and the event is ignored.
    /// </summary>
    private void OnInputChanged(OnInputChanged eventData)
    {
        if (pauseMenu.alpha != 1f)
            return;
        if (eventData.IsController())
        {
            DeactivateAllButtons();
            controllerIcons.SetActive(true);
            if (currentScreen == PauseScreen.GENERAL)
                inputManager.GetEventSystem().SetSelectedGameObject(generalFirstElement);
            // On a switch to controller, raycast blocking is turned off on every tab except DNA,
            // where it is left as it was.
            if (currentScreen != PauseScreen.DNA)
                RunManager.Instance.GetUIManager().ForceBlockRaycast(false);
        }
        else
        {
            // Mouse or keyboard: the tab buttons become clickable again, the icons hide, the
            // selection is cleared and raycast blocking is forced on.
            ActivateAllButtons();
            controllerIcons.SetActive(false);
            inputManager.GetEventSystem().SetSelectedGameObject(null);
            RunManager.Instance.GetUIManager().ForceBlockRaycast(true);
        }
    }
    /// <summary>
    /// The Menu action handlers are attached when the Menu map becomes active and detached on a
    /// switch to any other map, so tab cycling does not respond while another map is in use.
    /// </summary>
    private void OnInputMapSwitched(OnInputMapSwitched eventData)
    {
        if(eventData.NewInputMap == "Menu")
        {
            inputManager.GetInputMap("Menu").FindAction("Cancel").performed += CloseButton;
            inputManager.GetInputMap("Menu").FindAction("Close").performed += CloseButton;
            inputManager.GetInputMap("Menu").FindAction("PrimaryRight").performed += ChangeToRightMenu;
            inputManager.GetInputMap("Menu").FindAction("PrimaryLeft").performed += ChangeToLeftMenu;
        }
        else
        {
            inputManager.GetInputMap("Menu").FindAction("Cancel").performed -= CloseButton;
            inputManager.GetInputMap("Menu").FindAction("Close").performed -= CloseButton;
            inputManager.GetInputMap("Menu").FindAction("PrimaryRight").performed -= ChangeToRightMenu;
            inputManager.GetInputMap("Menu").FindAction("PrimaryLeft").performed -=ChangeToLeftMenu;
        }
    }
    public PauseScreen GetCurrentScreen() { return currentScreen; }
    /// <summary>
    /// True only at alpha exactly 1, so a menu still fading in or out reports as not enabled.
    /// </summary>
    public bool IsEnabled() { return pauseMenu.alpha == 1f; }
    public DnaUIController GetDnaUI() { return dnaUI; }
    public SettingsMenu GetSettingsUI() { return settingsUI; }
}
