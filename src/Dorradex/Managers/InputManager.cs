using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using TMPro;

namespace Dorradex.Managers
{
    public class InputManager : MonoBehaviour
    {
        public InputType inputState;

        private IEventBus eventBus;
        private EventSystem eventSystem;
        private Rumbler vibration;
        private InputActionMap previousMapToPause;
        private InputSprites ui;
        private Vector2 cursorPos;
        private RectTransform rectTrans;

        [SerializeField] private PlayerInput playerInput;

        [Header("Mouse & Keyboard")]
        [SerializeField] private RectTransform cursorCanvas;
        [SerializeField] private RectTransform cursor;
        [SerializeField] private Sprite menuCursor;
        [SerializeField] private Sprite menuCursorClick;
        [SerializeField] private Sprite gameCursor;
        private bool previousMouseState;
        private Mouse virtualMouse;
        private UnityEngine.UI.Image cursorImage;

        [Header("Controller")]
        [SerializeField] private PlayerControllerAim playerControllerAim;
        [Header("Virtual Mouse")]
        [SerializeField] private float cursorSpeed = 1000f;
        [SerializeField] private float padding = 35f;
        private ControllerType preferedController;

        public GameObject selected;

        private void Awake()
        {
            cursorImage = cursor.GetComponent<UnityEngine.UI.Image>();

            rectTrans = cursor.GetComponent<RectTransform>();

            eventBus = AppController.Instance.GetEventManager();
            eventBus.Subscribe<OnPlayerHit>(OnPlayerHit);
            eventBus.Subscribe<OnGamePaused>(OnGamePaused);
            eventBus.Subscribe<OnGameUnpaused>(OnGameUnpaused);
            eventBus.Subscribe<OnTreeMapActivated>(OnTreeMapActivated);
            eventBus.Subscribe<OnTreeMapNodeSelected>(OnTreeMapNodeSelected);
            eventBus.Subscribe<OnCutsceneStarted>(OnCutsceneStarted);
            eventBus.Subscribe<OnCutsceneFinished>(OnCutsceneFinished);
            eventBus.Subscribe<OnDialogTriggered>(OnDialogTriggered);
            eventBus.Subscribe<OnDialogFinished>(OnDialogFinished);
            eventBus.Subscribe<OnSceneStartedUnloading>(OnSceneStartedUnloading);
            eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventBus.Subscribe<OnWorldUnloaded>(OnWorldUnloaded);
            playerInput = GetComponent<PlayerInput>();
            eventSystem = GetComponent<EventSystem>();
            vibration = GetComponent<Rumbler>();
            ui = GetComponent<InputSprites>();

            // Assigned button events as duplicates so the game "hears" the inputs twice

            GetInputMap("Menu").FindAction("LeftClick").performed += CursorClick;
            GetInputMap("Menu").FindAction("LeftClick").canceled += CursorClick;
        }

        /// <summary>
        /// The system cursor is hidden and confined because the cursor image drawn on the canvas
        /// replaces it.
        /// </summary>
        private void Start()
        {
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Confined;

            playerInput.SwitchCurrentControlScheme("Keyboard");
            // Starts with the "None" map, so no gameplay or menu input works until an event
            // switches maps.
            playerInput.currentActionMap = playerInput.actions.FindActionMap("None");
        }

        private void Update()
        {
            // Mirrors the event system selection every frame so it can be seen in the inspector.
            selected = GetEventSystem().currentSelectedGameObject;

            UpdateInputChecker();

            UpdateCursorPosition();
        }

        /// <summary>
        /// Undoes everything Awake and EnableVirtualMouse set up, so handlers do not fire on a
        /// destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            DisableVirtualMouse();

            eventBus.Unsubscribe<OnPlayerHit>(OnPlayerHit);
            eventBus.Unsubscribe<OnGamePaused>(OnGamePaused);
            eventBus.Unsubscribe<OnGameUnpaused>(OnGameUnpaused);
            eventBus.Unsubscribe<OnTreeMapActivated>(OnTreeMapActivated);
            eventBus.Unsubscribe<OnTreeMapNodeSelected>(OnTreeMapNodeSelected);
            eventBus.Unsubscribe<OnCutsceneStarted>(OnCutsceneStarted);
            eventBus.Unsubscribe<OnCutsceneFinished>(OnCutsceneFinished);
            eventBus.Unsubscribe<OnDialogTriggered>(OnDialogTriggered);
            eventBus.Unsubscribe<OnDialogFinished>(OnDialogFinished);
            eventBus.Unsubscribe<OnSceneStartedUnloading>(OnSceneStartedUnloading);
            eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventBus.Unsubscribe<OnWorldUnloaded>(OnWorldUnloaded);

            GetInputMap("Menu").FindAction("LeftClick").performed -= CursorClick;
            GetInputMap("Menu").FindAction("LeftClick").canceled -= CursorClick;
        }

        #region Input Maps

        /// <summary>
        /// Game → Player will be able to play (movement, attack, etc)
        /// Hub → Character will walk around their room (limited exploration & movement)
        /// TreeMap → Player will have access to navigate the world map & initiate encounter / node action
        /// Dialog → Prevents other inputs while the DialogUI is active
        /// Menu → Blocks game events while UI is visible to player
        /// </summary>

        /// <returns>
        /// Returns the player input component.
        /// </returns>
        public PlayerInput GetPlayerInput()
        {
            return playerInput;
        }
        /// <summary>
        /// Switches InputActionMaps of player input component.
        /// </summary>
        /// <param name="newInputMap">String of the InputActionMap going to switch to.</param>
        /// <param name="disableAllInputFirst">Default set to true. Will disable all Input Action Maps first before switching.</param>
        public void SwitchInputMap(string newInputMap, bool disableAllInputFirst = true)
        {
            if (playerInput != null)
            {
                // Switching to the map that is already current does nothing. In that case no event
                // is published and the maps are not disabled.
                if (playerInput.currentActionMap == null || playerInput.currentActionMap.name != newInputMap)
                {
                    if (disableAllInputFirst)
                    {
                        //Disable all other input actions
                        GetInputMap("None").Disable();
                        GetInputMap("Game").Disable();
                        GetInputMap("Hub").Disable();
                        GetInputMap("Menu").Disable();
                        GetInputMap("TreeMap").Disable();
                        GetInputMap("Dialog").Disable();
                    }

                    // Listeners are told about the switch before the player input changes maps.
                    eventBus.Publish(new OnInputMapSwitched(newInputMap));
                    playerInput.SwitchCurrentActionMap(newInputMap);

                    GetInputMap(newInputMap).Enable();
                }
            }
        }  
        /// <summary>
        /// Finds the InputActionMap of the desired .
        /// </summary>
        /// <param name="newInputMap">String of the InputActionMap being searched for.</param>
        public InputActionMap GetInputMap(string newInputMap)
        {
            if (playerInput)
            {
                return playerInput.actions.FindActionMap(newInputMap);
            }

            return null;
        }
        /// <summary>
        /// Returns true when the current input map is the one passed in as a parameter
        /// </summary>
        public bool IsInputMapEnabled(string mapToCheck)
        {
            // This compares the name of the current map, not whether that map is enabled.
            // currentActionMap must not be null here.
            return playerInput.currentActionMap.name == mapToCheck;
        }
        #endregion

        #region Rebinding
        /// <summary>
        /// Converts InputAction.ToJSON to a string and saves it.
        /// </summary>
        public void SaveRebinds()
        {
            // The whole action asset, including any overrides, is stored as JSON under the
            // "rebinds" PlayerPrefs key.
            string rebinds = AppController.Instance.GetInputManager().GetPlayerInput().actions.ToJson();

            PlayerPrefs.SetString("rebinds", rebinds);
        }
        #endregion

        #region Cursor & Controls
        /// <summary>
        /// Decides once per frame whether to flip between mouse and keyboard and controller. Each
        /// branch only looks for input from the other device, so the state changes only when the
        /// player actually uses the other one.
        /// </summary>
        public void UpdateInputChecker()
        {
            // Check for Controller
            if (inputState == InputType.MouseKeyboard)
            {
                // Detection uses the legacy Input class and its named axes, so those axis names
                // must exist in the project's input settings.
                if (IsControllerInput() && Gamepad.current != null)
                {
                    playerInput.SwitchCurrentControlScheme("Gamepad");

                    inputState = InputType.Controller;

                    SetCursorActive(false);

                    if (playerControllerAim && IsInputMapEnabled("Game"))
                    {
                        playerControllerAim.Activate();
                    }

                    eventBus.Publish(new OnInputChanged(inputState));
                }
            }

            // Check for Mouse
            else if (inputState == InputType.Controller)
            {
                // Losing the gamepad also counts as switching back to mouse and keyboard.
                if (IsMouseKeyboard() || Gamepad.current == null)
                {
                    playerInput.SwitchCurrentControlScheme("Keyboard");

                    // Clearing the selection stops a UI element picked by gamepad navigation from
                    // staying highlighted under the mouse.
                    EventSystem.current.SetSelectedGameObject(null);

                    inputState = InputType.MouseKeyboard;

                    SetCursorActive(true);
                    playerControllerAim.Deactivate();

                    eventBus.Publish(new OnInputChanged(InputType.MouseKeyboard));

                    // If the gamepad disconnected during play, the general pause screen is opened.
                    if (Gamepad.current == null)
                    {
                        if (IsInputMapEnabled("Game"))
                        {
                            RunManager.Instance.GetUIManager().GetPauseUI().Enable(PauseScreen.GENERAL);
                        }
                    }
                }
            }
        }
        private void UpdateCursorPosition()
        {
            if (cursorImage.gameObject.activeSelf)
            {
                rectTrans.anchoredPosition = GetCursorCanvasPosition();
            }
        }

        public void EnableVirtualMouse()
        {
            if (virtualMouse == null)
            {
                virtualMouse = (Mouse)InputSystem.AddDevice("VirtualMouse");
            }
            else if (!virtualMouse.added)
            {
                InputSystem.AddDevice(virtualMouse);
            }

            // The virtual mouse starts at the screen centre every time it is enabled. A device
            // kept from an earlier call is added back rather than created again, so only one
            // "VirtualMouse" device is ever made by this class.
            InputState.Change(virtualMouse.position, new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));

            // Once enabled, the stick-driven position is written after every input system update.
            InputSystem.onAfterUpdate -= UpdateVirtualMousePosition;
            InputSystem.onAfterUpdate += UpdateVirtualMousePosition;
        }

        public void DisableVirtualMouse()
        {
            if (virtualMouse != null)
            {
                InputSystem.RemoveDevice(virtualMouse);
            }

            // The handler is removed even when no device exists. Removing a delegate that was
            // never added does nothing, so this is fine to call from OnDestroy in any state.
            InputSystem.onAfterUpdate -= UpdateVirtualMousePosition;
        }

        /// <summary>
        /// Moves the virtual mouse with the left stick and mirrors the south button as the left
        /// mouse button. It returns early with no device, when the device has been removed, or when
        /// no gamepad is connected.
        /// </summary>
        private void UpdateVirtualMousePosition()
        {
            if (virtualMouse == null || !virtualMouse.added || Gamepad.current == null) { return; }

            Vector2 deltaValue = Gamepad.current.leftStick.ReadValue();
            // Unscaled time keeps the cursor moving while the game is paused with a time scale of
            // zero. For example, with the stick fully right, a speed of 1000 and a 0.016 s frame,
            // the cursor moves 16 pixels.
            deltaValue *= cursorSpeed * Time.unscaledDeltaTime;

            Vector2 currentPosition = virtualMouse.position.ReadValue();
            Vector2 newPosition = currentPosition + deltaValue;

            // Clamping by padding keeps the cursor at least that many pixels inside every screen
            // edge. With the default 35 on a 1920 wide screen, x stays between 35 and 1885.
            newPosition.x = Mathf.Clamp(newPosition.x, padding, Screen.width - padding);
            newPosition.y = Mathf.Clamp(newPosition.y, padding, Screen.height - padding);

            InputState.Change(virtualMouse.position, newPosition);
            InputState.Change(virtualMouse.delta, deltaValue);

            bool currentMouseState = Gamepad.current.buttonSouth.IsPressed();

            // The button state is written only when it changes. This gives one press and one
            // release, rather than a fresh state write every frame while the button is held.
            if (previousMouseState != currentMouseState)
            {
                MouseState mouseState = new MouseState();
                // The current state is copied first, so that setting the left button keeps the
                // position and delta written just above.
                virtualMouse.CopyState<MouseState>(out mouseState);
                mouseState.WithButton(MouseButton.Left, currentMouseState);
                InputState.Change(virtualMouse, mouseState);
                previousMouseState = currentMouseState;
            }
            
        }

        private void AnchorCursor(Vector2 position)
        {
        }

        /// <summary>
        /// Sets cursor sprite to the GRAY UI cursors
        /// </summary>
        public void ChangeToMenuCursor()
        {
            cursorImage.sprite = menuCursor;
            // The menu sprite's tip sits near its top left corner, so the pivot is moved there to
            // put the click point under the mouse position.
            cursorImage.rectTransform.pivot = new Vector2(0.2f, 0.8f);
        } 
        /// <summary>
        /// Sets cursor sprite to the WHITE in-game cursors
        /// </summary>
        public void ChangeToGameCursor()
        {
            cursorImage.sprite = gameCursor;
            // The game cursor is centred on the mouse position.
            cursorImage.rectTransform.pivot = new Vector2(0.5f, 0.5f);
        }

        /// <summary>
        /// Changes cursor sprite when the player clicks.
        /// </summary>
        private void CursorClick(InputAction.CallbackContext obj)
        {
            // Runs on both press and release of LeftClick, so pressing shows the click sprite and
            // releasing swaps back. It does nothing while the game cursor is shown.
            if (cursorImage.sprite == menuCursor || cursorImage.sprite == menuCursorClick)
            {
                cursorImage.sprite = cursorImage.sprite == menuCursor ? menuCursorClick : menuCursor;
            }
        }
        /// <summary>
        /// Returns true if input is from mouse or keyboard movement.
        /// </summary>
        private bool IsMouseKeyboard()
        {
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.I) ||
              Input.GetKey(KeyCode.E) || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.Space) || Input.GetMouseButton(0) || Input.GetMouseButton(1) ||
              Input.GetMouseButton(2) || Input.GetAxis("Horizontal") != 0 || Input.GetAxis("Vertical") != 0 || Input.GetAxis("Mouse ScrollWheel") != 0)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Returns true if input is from controller movement.
        /// </summary>
        private bool IsControllerInput()
        {
            if (Input.GetKey(KeyCode.JoystickButton0) || Input.GetKey(KeyCode.JoystickButton1) || Input.GetKey(KeyCode.JoystickButton2) || Input.GetKey(KeyCode.JoystickButton3) || Input.GetKey(KeyCode.JoystickButton4) ||
                Input.GetKey(KeyCode.JoystickButton5) || Input.GetKey(KeyCode.JoystickButton6) || Input.GetKey(KeyCode.JoystickButton7) || Input.GetKey(KeyCode.JoystickButton8) || Input.GetKey(KeyCode.JoystickButton9) ||
                Input.GetKey(KeyCode.JoystickButton10) || Input.GetKey(KeyCode.JoystickButton11) || Input.GetKey(KeyCode.JoystickButton12) || Input.GetKey(KeyCode.JoystickButton13) || Input.GetKey(KeyCode.JoystickButton14) ||
                Input.GetKey(KeyCode.JoystickButton15) || Input.GetKey(KeyCode.JoystickButton16) || Input.GetKey(KeyCode.JoystickButton17) || Input.GetKey(KeyCode.JoystickButton18) || Input.GetKey(KeyCode.JoystickButton19) ||
                Input.GetAxis("Controller Horizontal") != 0 || Input.GetAxis("Controller Vertical") != 0 || Input.GetAxis("Aim Horizontal") != 0 ||
                Input.GetAxis("Aim Vertical") != 0 || Input.GetAxis("Left Trigger") != 0 || Input.GetAxis("Right Trigger") != 0)
            {
                return true;
            }

            return false;
        } 
        /// <summary>
        /// Gets the cursor position on the cursor canvas, which is an anchored child of the RunManager canvas
        /// </summary>
        public Vector2 GetCursorCanvasPosition()
        {
            Vector2 mouseToScreenPos;

            if (inputState == InputType.Controller)
            {
                // In controller mode this reads virtualMouse, so EnableVirtualMouse must have run
                // before the cursor is drawn.
                mouseToScreenPos = new Vector2(virtualMouse.position.ReadValue().x / Screen.width, virtualMouse.position.ReadValue().y / Screen.height);
            }
            else
            {   
                mouseToScreenPos = new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);
            }

            Vector2 normalizedPos = mouseToScreenPos - new Vector2(0.5f, 0.5f);

            Vector2 canvasSize = cursorCanvas.sizeDelta;

            return Vector3.Scale(normalizedPos, canvasSize);
        }
        #endregion

        #region GetComponents & Booleans
        /// <summary>
        /// Is controller currently selected as current input type.
        /// </summary>
        public bool UsingController()
        {
            return inputState == InputType.Controller;
        }
        /// <summary>
        /// Gets the position as a Vector 3 of the mouse or controller cursor.
        /// </summary>
        public Vector3 GetCursorPosition()
        {
            return cursorImage.transform.position;
        }

        /// <summary>
        /// Returns cursor as Rect Trans
        /// </summary>
        public RectTransform GetCursor()
        {
            return cursor;
        }

        /// <summary>
        /// Returns the PlayerControllerAim as a component
        /// </summary>
        public PlayerControllerAim GetPlayerAim()
        {
            return playerControllerAim;
        }

        /// <summary>
        /// Shows or hides cursor game object of input manager.
        /// </summary>
        public void SetCursorActive(bool active)
        {
            // The active state is only set when it differs, which avoids repeated enable and
            // disable calls every time the input type is checked.
            if (active != cursor.gameObject.activeSelf)
            {
                cursor.gameObject.SetActive(active);
            }
        }
        /// <summary>
        /// Gets current Event System.
        /// </summary>
        public EventSystem GetEventSystem()
        {
            return eventSystem;
        }
        /// <summary>
        /// Gets the input type UI attached to the same object as the input manager.
        /// </summary>
        public InputSprites GetInputUI()
        {
            return ui;
        }

        /// <summary>
        /// Get the type of controller the user is currently using.
        /// </summary>
        public ControllerType GetPreferedController()
        {
            // Xbox Keyboard or PS Keyboard
            return preferedController;
        }
        public void SetCursorSpeed(float newSpeed)
        {
            cursorSpeed = newSpeed;
        }
        /// <summary>
        /// Sets the type of controller the user is currently using.
        /// </summary>
        public void SetPreferedController(ControllerType newController)
        {
            // Xbox Keyboard or PS Keyboard
            preferedController = newController;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Vibrates controller on player taking damage. Default values.
        /// </summary>
        private void OnPlayerHit(OnPlayerHit eventData)
        {
            if (UsingController())
            {
                // This uses full strength on both motors for 0.2 seconds, and only when the
                // controller is the active input.
                vibration.RumbleConstant(1f, 1f, 0.2f);
            }
        }

        /// <summary>
        /// Stop control of player input (so they can't move or keyboard input) while new scene is loading.
        /// </summary>
        private void OnSceneStartedUnloading(OnSceneStartedUnloading eventData)
        {
            // Input is switched to "None" while the scene unloads, so the player cannot act during
            // the load.
            SwitchInputMap("None");
        }

        /// <summary>
        /// Always set the previous input map to the one it was before the pause + active the menu input map.
        /// </summary>
        private void OnGamePaused(OnGamePaused eventData)
        {
            // The guard keeps a second pause, or a pause while a dialog already uses Menu, from
            // overwriting the saved map with Menu.
            if (playerInput.currentActionMap.name != "Menu")
            {
                playerControllerAim.Deactivate();

                previousMapToPause = playerInput.currentActionMap;
                SwitchInputMap("Menu");
            }
        }
        /// <summary>
        /// Reset to previous input map on unpause.
        /// </summary>
        private void OnGameUnpaused(OnGameUnpaused eventData)
        {
            if (UsingController())
            {
                playerControllerAim.Activate();
            }

            // Just in case the game is unpaused but there was a dialog UI on screen
            if (previousMapToPause != null)
            {
                SwitchInputMap(previousMapToPause.name);
            }
        }
        /// <summary>
        /// Opens Treemap Input Map.
        /// </summary>
        private void OnTreeMapActivated(OnTreeMapActivated eventData)
        {
            SwitchInputMap("TreeMap");
        }

        /// <summary>
        /// Disables All Input Maps → disables User Input while encounter being loaded.
        /// </summary>
        private void OnTreeMapNodeSelected(OnTreeMapNodeSelected eventData)
        {
            SwitchInputMap("None");
        }

        /// <summary>
        /// Stop Player Movement + Disables All Input Maps → disables User Input while cutscene is being played.
        /// </summary>
        private void OnCutsceneStarted(OnCutsceneStarted eventData)
        {
            // RunManager may not exist outside a run, so movement is only stopped when it does.
            if (RunManager.Instance != null)
            {
                RunManager.Instance.GetActivePlayer().StopMovement();
            }

            SwitchInputMap("None");
            playerControllerAim.Deactivate();
        }

        /// <summary>
        /// Loads game inputs back in.
        /// </summary>
        private void OnCutsceneFinished(OnCutsceneFinished eventData)
        {
            SwitchInputMap("Game");

            if (UsingController())
            {
                playerControllerAim.Activate();
            }
        }
        /// <summary>
        /// Deactivates controller aim.
        /// </summary>
        private void OnRoomUnloaded(OnRoomUnloaded eventData)
        {
            playerControllerAim.Deactivate();
        }

        private void OnWorldUnloaded(OnWorldUnloaded eventData)
        {
            playerControllerAim.Deactivate();
        }

        private void OnDialogTriggered(OnDialogTriggered eventData)
        {
            SwitchInputMap("Menu");
        }

        private void OnDialogFinished(OnDialogFinished eventData)
        {
            SwitchInputMap("Game");
        }

        #endregion
    }
}
