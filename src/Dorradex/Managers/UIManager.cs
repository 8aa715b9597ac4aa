/*
 * Wires the game's UI layer to input and game events. On Awake it finds the controller component
 * on each panel's CanvasGroup and takes the input manager from AppController, and on Start it
 * subscribes to event bus messages. Input map switches decide which pause and menu handlers are
 * attached, so pause and DNA actions reach these handlers only while the matching map is active. A
 * single canPause flag gates opening the pause and DNA screens: world loads, room loads and the
 * end of a dialog raise it, and the start of a dialog lowers it. A string extension that pads text
 * and wraps it in a colour tag is also kept here.
 */
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace Dorradex.Managers
{
   public class UIManager : MonoBehaviour
   {
        /// <summary>
        /// Set in Start, not Awake, and OnDestroy unsubscribes through it, so it holds a value only
        /// once Start has run.
        /// </summary>
        private IEventBus eventBus;
        private InputManager inputManager;

        [Header("MAIN CANVAS")]
        [SerializeField] private Canvas canvas;
        [SerializeField] private CanvasGroup canvasGroup;

        [Header("COMPONENTS")]
        [SerializeField] private CanvasGroup hudCanvasGroup;
        [SerializeField] private CanvasGroup pauseCanvasGroup;
        [SerializeField] private CanvasGroup treeMapCanvasGroup;
        [SerializeField] private CanvasGroup deathCanvasGroup;
        [SerializeField] private CanvasGroup popUpsCanvasGroup;
        [SerializeField] private CanvasGroup dialogCanvasGroup;

        /// <summary>
        /// Resolved in Awake from the GameObjects of the serialized canvas groups, so each panel's
        /// controller must sit on the same GameObject as its CanvasGroup; if the component is
        /// missing, GetComponent leaves the field null.
        /// </summary>
        private DialogController dialogUI;
        private HudUIController hudUI;
        private PauseUIController pauseUI;
        private TreeMapUIController treeMapUI;
        private DeathUIController deathUI;
        private PopUpsUIController popUpsUI;
        [SerializeField] private RectTransform dnaCanvasRt;

        /// <summary>
        /// Starts false, so the pause and DNA screens cannot open until a world or room has loaded;
        /// a triggered dialog lowers it again until the dialog finishes.
        /// </summary>
        private bool canPause;

        private void Awake()
        {        
            dialogUI = dialogCanvasGroup.gameObject.GetComponent<DialogController>();
            hudUI = hudCanvasGroup.gameObject.GetComponent<HudUIController>();
            pauseUI = pauseCanvasGroup.gameObject.GetComponent<PauseUIController>();
            treeMapUI = treeMapCanvasGroup.gameObject.GetComponent<TreeMapUIController>();
            deathUI = deathCanvasGroup.gameObject.GetComponent<DeathUIController>();
            popUpsUI = popUpsCanvasGroup.gameObject.GetComponent<PopUpsUIController>();

            // The input manager is fetched here, while the event bus is fetched in Start;
            // AppController must already exist when Awake runs.
            inputManager = AppController.Instance.GetInputManager();
        }

        private void Start()
        {
            eventBus = AppController.Instance.GetEventManager();
            eventBus.Subscribe<OnInputChanged>(OnInputChanged);
            eventBus.Subscribe<OnInputMapSwitched>(OnInputMapSwitched);
            eventBus.Subscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Subscribe<OnRoomLoaded>(OnRoomLoaded);
            eventBus.Subscribe<OnDialogTriggered>(OnDialogTriggered);
            eventBus.Subscribe<OnDialogFinished>(OnDialogFinished);
        }

        private void OnDestroy()
        {
            // If AppController no longer exists, nothing is unsubscribed. Otherwise all five input
            // handlers are removed regardless of which map is active, since removing a handler
            // that is not attached has no effect.
            if (AppController.Instance == null) { return; }

            inputManager.GetInputMap("Game").FindAction("Pause").performed -= OpenPauseMenu;
            inputManager.GetInputMap("Game").FindAction("DNA").performed -= OpenDNAMenu;
            inputManager.GetInputMap("Menu").FindAction("Close").performed -= CloseMenu;
            inputManager.GetInputMap("Menu").FindAction("Cancel").performed -= CloseMenu;
            inputManager.GetInputMap("Menu").FindAction("DNA").performed -= InMenuDNAButton;

            eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
            eventBus.Unsubscribe<OnInputMapSwitched>(OnInputMapSwitched);
            eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Unsubscribe<OnRoomLoaded>(OnRoomLoaded);
            eventBus.Unsubscribe<OnDialogTriggered>(OnDialogTriggered);
            eventBus.Unsubscribe<OnDialogFinished>(OnDialogFinished);
        }

        private void OpenPauseMenu(InputAction.CallbackContext obj)
        {
            // Reached only while the Game map's handlers are attached; canPause also blocks
            // opening during a dialog or before the first world or room load.
            if (!canPause) { return; }
            if (obj.performed)
                pauseUI.Enable(PauseScreen.GENERAL);
        }

        private void OpenDNAMenu(InputAction.CallbackContext obj)
        {
            if (!canPause) { return; }
            if (obj.performed)
                pauseUI.Enable(PauseScreen.DNA);
        }

        private void CloseMenu(InputAction.CallbackContext obj)
        {
            // Closing needs three things: the action performed, the pause UI currently enabled,
            // and DnaManager reporting no piece still waiting to be placed, so the menu cannot be
            // left in the middle of a placement. Close and Cancel both route here.
            if (obj.performed && pauseUI.IsEnabled() && !DnaManager.Instance.HasPieceToPlace())
                pauseUI.Disable();
        }

        private void InMenuDNAButton(InputAction.CallbackContext obj)
        {
            // Works as a toggle on the Menu map. On the DNA screen it goes through CloseMenu and
            // so obeys CloseMenu's conditions; on any other screen it switches to DNA only when
            // canPause allows. The same context is passed on, so CloseMenu's performed check
            // passes.
            if (!obj.performed) { return; }
            if (pauseUI.GetCurrentScreen() == PauseScreen.DNA)
                CloseMenu(obj);
            else if (canPause)
                pauseUI.Enable(PauseScreen.DNA);
        }

        public void ForceBlockRaycast(bool newState)
        {
            // Sets raycast blocking on the root group directly; while the pause canvas is hidden,
            // the next OnInputChanged overwrites this value.
            canvasGroup.blocksRaycasts = newState;
        }

        public Canvas GetUICanvas() => canvas;
        public RectTransform GetDnaCanvasRt() => dnaCanvasRt;
        public bool CanPause() => canPause;
        public void SetCanPause(bool newState) => canPause = newState;
        public HudUIController GetHudUI() => hudUI;
        public PauseUIController GetPauseUI() => pauseUI;
        public TreeMapUIController GetTreeMapUI() => treeMapUI;
        public DeathUIController GetDeathUI() => deathUI;
        public PopUpsUIController GetPopUpsUI() => popUpsUI;
        public DialogController GetDialogUI() => dialogUI;
        public CanvasGroup GetDialogCanvasGroup() => dialogCanvasGroup;
        public CanvasGroup GetHudCanvasGroup() => hudCanvasGroup;
        public CanvasGroup GetPauseCanvasGroup() => pauseCanvasGroup;
        public CanvasGroup GetTreeMapCanvasGroup() => treeMapCanvasGroup;
        public CanvasGroup GetDeathCanvasGroup() => deathCanvasGroup;

        #region EVENTS
        private void OnInputChanged(OnInputChanged eventData)
        {
            // Alpha 0 is taken as the pause panel being hidden; while it shows, raycast blocking
            // is left alone. Otherwise IsController() returning true turns blocking off, and any
            // other input turns it on.
            if (pauseCanvasGroup.alpha == 0)
            {
                canvasGroup.blocksRaycasts = !eventData.IsController();
            }
        }

        private void OnInputMapSwitched(OnInputMapSwitched eventData)
        {
            // Map names are compared as exact strings. "Game" attaches the pause and DNA openers
            // and detaches the menu handlers, "Menu" does the reverse, and any other name detaches
            // all five.
            if (eventData.NewInputMap == "Game")
            {
                inputManager.GetInputMap("Game").FindAction("Pause").performed += OpenPauseMenu;
                inputManager.GetInputMap("Game").FindAction("DNA").performed += OpenDNAMenu;
                inputManager.GetInputMap("Menu").FindAction("Close").performed -= CloseMenu;
                inputManager.GetInputMap("Menu").FindAction("Cancel").performed -= CloseMenu;
                inputManager.GetInputMap("Menu").FindAction("DNA").performed -= InMenuDNAButton;
            }
            else if (eventData.NewInputMap == "Menu")
            {
                inputManager.GetInputMap("Game").FindAction("Pause").performed -= OpenPauseMenu;
                inputManager.GetInputMap("Game").FindAction("DNA").performed -= OpenDNAMenu;
                inputManager.GetInputMap("Menu").FindAction("Close").performed += CloseMenu;
                inputManager.GetInputMap("Menu").FindAction("Cancel").performed += CloseMenu;
                inputManager.GetInputMap("Menu").FindAction("DNA").performed += InMenuDNAButton;
            }
            else
            {
                inputManager.GetInputMap("Game").FindAction("Pause").performed -= OpenPauseMenu;
                inputManager.GetInputMap("Game").FindAction("DNA").performed -= OpenDNAMenu;
                inputManager.GetInputMap("Menu").FindAction("Close").performed -= CloseMenu;
                inputManager.GetInputMap("Menu").FindAction("Cancel").performed -= CloseMenu;
                inputManager.GetInputMap("Menu").FindAction("DNA").performed -= InMenuDNAButton;
            }

        }
        #endregion
        private void OnWorldLoaded(OnWorldLoaded eventData)
        {
            SetCanPause(true);
            // Loading a world re-enables pausing and shows the entry pop-up for the world that was
            // loaded.
            GetPopUpsUI().ShowWorldEnterPopUp(eventData.WorldLoaded, 1f, 1.5f, 1f);
        }

        private void OnRoomLoaded(OnRoomLoaded eventData)
        {
            // Room loads also raise the flag, independently of whether a dialog has finished.
            SetCanPause(true);
        }

        private void OnDialogTriggered(OnDialogTriggered eventData)
        {
            SetCanPause(false);
        }

        private void OnDialogFinished(OnDialogFinished eventData)
        {
            SetCanPause(true);
        }
    }

    // Didn't know where to put it otherwise
    public static class IStringExtension
    {
        /// <summary>
        /// Only the length of baseString is used. The result is one '0' for each character by which
        /// baseString is longer than newString, followed by newString wrapped in a rich-text color
        /// tag built from colorCode. Example: baseString "1234", newString "56" and colorCode
        /// "FF0000" give "00&lt;color=#FF0000&gt;56&lt;/color&gt;". When newString is as long or
        /// longer, diffe is zero or negative, the loop never runs and no padding is added.
        /// </summary>
        public static string MergeStrings(this string baseString, string newString, string colorCode)
        {
            char[] baseChars = baseString.ToCharArray();
            char[] newChars = newString.ToCharArray();

            int diffe = baseChars.Length - newChars.Length;
            string mergedString = "";
            for (int i = 0; i < diffe; i ++)
            {
                mergedString += "0";
            }
            mergedString += $"<color=#{colorCode}>{newString}</color>";
            return mergedString;
        }
    }
}
