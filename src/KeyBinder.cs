/*
 * Drives one rebind button for the first action in a list and copies each change onto the other
 * actions. On Start and on each OnInputChanged event it picks the keyboard or gamepad binding and
 * reads the saved value from PlayerPrefs. If nothing is saved it stores the current binding as the
 * default; otherwise it reapplies the saved value. StartRebinding runs an interactive rebind, and
 * RebindComplete refuses a path already used by another action in the same map, or else copies it
 * to the other actions and saves it. Each change refreshes the label and publishes OnKeyRebinded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Dorradex.Managers;
using UnityEngine.UI;
using TMPro;
using Localization;

public class KeyBinder : MonoBehaviour
{
    private InputManager input;
    
    [Header("ACTION")]
    [SerializeField] private int id = 0;
    /// <summary>
    /// Only actions[0] is rebound interactively and read for paths; the remaining actions only
    /// receive copies of its overrides.
    /// </summary>
    [SerializeField] private List<InputActionReference> actions = null;
    [SerializeField] private InputInteraction interaction;
    [Header("BINDING DETAILS")]
    [SerializeField] private bool acceptController = true;

    [Header("COMPONENTS")]
    [SerializeField] private LocalizeTM bindingDisplayNameText = null;
    [SerializeField] private GameObject startRebindObject = null;
    [SerializeField] private GameObject waitingForInputObject = null;
    private Button button;

    [SerializeField] private bool acceptMouseInput = false;
    /// <summary>
    /// Empty for a plain binding; otherwise the composite part name, of which only "up", "down",
    /// "left" and "right" map to a compositeIndex.
    /// </summary>
    [SerializeField] private string compositeBinding = "";
    /// <summary>
    /// Index of the composite part used for saving and loading; stays 0 when compositeBinding is
    /// any other name.
    /// </summary>
    private int compositeIndex = 0;
    /// <summary>
    /// Binding that is rebound, shown on the label and checked for duplicates; set by
    /// InitRebindKey.
    /// </summary>
    private int bindingIndex = -1;
    /// <summary>
    /// Either "Keyboard" or "Gamepad"; because it is part of the save key, the two devices keep
    /// separate saved bindings.
    /// </summary>
    private string bindingMask = "";
    private string buttonName = "";
    private InputActionRebindingExtensions.RebindingOperation rebindingOperation;

    private void Awake() {
        input = AppController.Instance.GetInputManager();
        button = startRebindObject.GetComponent<Button>();
        AppController.Instance.GetEventManager().Subscribe<OnInputChanged>(OnInputChanged);
    }

    private void Start() {
        // The fixed positions 1 to 4 expect the composite's parts to follow its head binding at
        // index 0 in this order.
        if(compositeBinding == "up") {
            compositeIndex = 1;
        } else if(compositeBinding == "down") {
            compositeIndex = 2;
        }

        
        if(compositeBinding == "left") {
            compositeIndex = 3;
        } else if(compositeBinding == "right") {
            compositeIndex = 4;
        }


        // Must run before the PlayerPrefs lookup, since it sets bindingMask, which forms the key.
        InitRebindKey();

        string rebinds = PlayerPrefs.GetString("rebind_" + bindingMask + id.ToString(), string.Empty);
        // No saved value, so the current binding becomes the stored default: composites save the
        // full path, plain bindings only the part after the device, e.g. "<Keyboard>/space" saves
        // "space".
        if (string.IsNullOrEmpty(rebinds)) {
            if(compositeBinding != "") {
                SaveRebind(actions[0].action.bindings[compositeIndex].effectivePath);
            } else {
                SaveRebind(actions[0].action.bindings[bindingIndex].effectivePath.Split('/', 2)[1]);
            }
        } else {      
            LoadRebind(rebinds);
        }
    }

    private void OnDestroy() {
        AppController.Instance.GetEventManager().Unsubscribe<OnInputChanged>(OnInputChanged);
    }

    public void InitRebindKey() {
        if(input.UsingController()) {
            // On a gamepad the parent row is hidden for binders that don't accept a controller.
            transform.parent.gameObject.SetActive(acceptController);
            bindingMask = "Gamepad";
        } else {
            transform.parent.gameObject.SetActive(true);
            bindingMask = "Keyboard";
        }

        if(compositeBinding != "") {
            // Composites are found by part name, plain bindings by the first binding in the
            // bindingMask group.
            bindingIndex = actions[0].action.bindings.IndexOf(x => x.isPartOfComposite && x.name == compositeBinding);
        } else {
            bindingIndex = actions[0].action.GetBindingIndex(bindingMask);
        }

        buttonName = InputControlPath.ToHumanReadableString(actions[0].action.bindings[bindingIndex].effectivePath, InputControlPath.HumanReadableStringOptions.OmitDevice);

        if(input.UsingController()) {
            bindingDisplayNameText.OverrideText(input.GetInputUI().TranslateKey(buttonName));
        } else {
            // When TranslateKey changes the name, the result is used as a localization key;
            // otherwise it is shown as literal text. On a controller it is always literal.
            if(buttonName != input.GetInputUI().TranslateKey(buttonName)) {
                bindingDisplayNameText.SetLocalizationKey(input.GetInputUI().TranslateKey(buttonName));
            } else {
                bindingDisplayNameText.OverrideText(input.GetInputUI().TranslateKey(buttonName));
            }
        }

        AppController.Instance.GetEventManager().Publish<OnKeyRebinded>(new OnKeyRebinded(interaction, bindingDisplayNameText.GetText(), buttonName));
    }

    public void StartRebinding() {
        StartCoroutine(StartRebindingCoroutine());
    }

    /// <summary>
    /// Swaps the start button for the waiting indicator and waits 0.15 s of real time, so the wait
    /// also ends with Time.timeScale at zero. It then switches the input map to "None" and listens
    /// on bindingIndex of actions[0].
    /// </summary>
    private IEnumerator StartRebindingCoroutine() {
        startRebindObject.SetActive(false);
        waitingForInputObject.SetActive(true);

        yield return new WaitForSecondsRealtime(0.15f);

        AppController.Instance.GetInputManager().SwitchInputMap("None");
        if(acceptMouseInput) {
            // OnMatchWaitForAnother keeps listening 0.5 s after a match in case a better candidate
            // arrives; the other branch also excludes mouse controls.
            rebindingOperation = actions[0].action.PerformInteractiveRebinding(bindingIndex)
                .OnMatchWaitForAnother(0.5f)
                .OnComplete(operation => RebindComplete())
                .Start();
        } else {
            rebindingOperation = actions[0].action.PerformInteractiveRebinding(bindingIndex)
                .WithControlsExcluding("Mouse")
                .OnMatchWaitForAnother(0.5f)
                .OnComplete(operation => RebindComplete())
                .Start();
        }

        AppController.Instance.GetEventManager().Publish<OnKeyRebindStarted>(new OnKeyRebindStarted());
    }

    private void RebindComplete() {
        // A duplicate is refused: the path the operation set is replaced by the saved one, and
        // nothing new is saved.
        if (CheckDuplicateBindings(actions[0], bindingIndex)) {
            rebindingOperation.Dispose();
            LoadRebind(PlayerPrefs.GetString("rebind_" + bindingMask + id.ToString()));
        } else {
            // The path is accepted, so the label is refreshed from the new effective path before
            // the operation is disposed.
            buttonName = InputControlPath.ToHumanReadableString(actions[0].action.bindings[bindingIndex].effectivePath, InputControlPath.HumanReadableStringOptions.OmitDevice);
            if(!input.UsingController() && buttonName != input.GetInputUI().TranslateKey(buttonName)) {
                bindingDisplayNameText.SetLocalizationKey(input.GetInputUI().TranslateKey(buttonName));
            } else {
                bindingDisplayNameText.OverrideText(input.GetInputUI().TranslateKey(buttonName));
            }
            rebindingOperation.Dispose();
            
            if(compositeBinding != "") {
                // Composite: the full effective path at compositeIndex is copied to the same index
                // on every other action and saved whole.
                string path = actions[0].action.bindings[compositeIndex].effectivePath;

                for(int i = 1; i < actions.Count; i++) {
                    actions[i].action.ApplyBindingOverride(compositeIndex, path);
                }
                SaveRebind(path);
            } else {
                // Plain binding: "<Keyboard>/space" splits into device "<Keyboard>" and binding
                // "space". The override is rebuilt from both for each other action at
                // bindingIndex, and only "space" is saved.
                string device = actions[0].action.bindings[bindingIndex].effectivePath.Split('/')[0];
                string binding = actions[0].action.bindings[bindingIndex].effectivePath.Split('/', 2)[1];

                for(int i = 1; i < actions.Count; i++) {
                    actions[i].action.ApplyBindingOverride(bindingIndex, new InputBinding {
                        groups = device, 
                        overridePath = device + "/" + binding 
                    });
                }
                SaveRebind(binding);
            }
        }

        // Runs for both outcomes: restores the button, returns input to the "Menu" map and
        // publishes the final label.
        startRebindObject.SetActive(true);
        waitingForInputObject.SetActive(false);
        AppController.Instance.GetInputManager().SwitchInputMap("Menu");
        

        AppController.Instance.GetEventManager().Publish<OnKeyRebinded>(new OnKeyRebinded(interaction, bindingDisplayNameText.GetText(), buttonName));
    }

    public void SaveRebind(string newRebind) {
        PlayerPrefs.SetString("rebind_" + bindingMask + id.ToString(), newRebind);
    }
    
    /// <summary>
    /// Saves the current binding of actions[0] under the current key, in the same format Start uses
    /// for a default.
    /// </summary>
    public void SaveRebind() {
        if(compositeBinding != "") {
            SaveRebind(actions[0].action.bindings[compositeIndex].effectivePath);
            return;
        } else {
            SaveRebind(actions[0].action.bindings[bindingIndex].effectivePath.Split('/', 2)[1]);
        }
    }

    /// <summary>
    /// Applies a saved value to every action, actions[0] included. Composites take it as a full
    /// path at compositeIndex. Plain bindings get "&lt;" + device + "&gt;/" + value, applied to
    /// bindings of the bindingMask group rather than by index. The label is then refreshed and
    /// OnKeyRebinded published.
    /// </summary>
    private void LoadRebind(string bindingString) {
        if(compositeBinding != "") {
            for(int i = 0; i < actions.Count; i++) {
                actions[i].action.ApplyBindingOverride(compositeIndex, bindingString);
            }
        } else {
            // Saved mouse buttons would otherwise be rebuilt as "<Keyboard>/leftButton"; their
            // names are remapped to the Mouse device.
            string mouseBinding = bindingString is "leftButton" or "rightButton" or "middleButton" or "forwardButton" or "backButton" ? "Mouse" : bindingMask;

            for(int i = 0; i < actions.Count; i++) {
                actions[i].action.ApplyBindingOverride(new InputBinding {
                    groups = bindingMask, 
                    overridePath = "<" + mouseBinding + ">/" + bindingString 
                });
            }
        }

        buttonName = InputControlPath.ToHumanReadableString(actions[0].action.bindings[bindingIndex].effectivePath, InputControlPath.HumanReadableStringOptions.OmitDevice);
        if(!input.UsingController() && buttonName != input.GetInputUI().TranslateKey(buttonName)) {
            bindingDisplayNameText.SetLocalizationKey(input.GetInputUI().TranslateKey(buttonName));
        } else {
            bindingDisplayNameText.OverrideText(input.GetInputUI().TranslateKey(buttonName));
        }
        AppController.Instance.GetEventManager().Publish<OnKeyRebinded>(new OnKeyRebinded(interaction, bindingDisplayNameText.GetText(), buttonName));
    }

    /// <summary>
    /// Scans every binding in the map that holds the action and returns true at the first binding
    /// of another action with the same effective path. Bindings of the same action, such as other
    /// parts of its composite, are never compared. The parameter hides the field of the same name.
    /// </summary>
    private bool CheckDuplicateBindings(InputAction action, int bindingIndex) {
        InputBinding newBinding = action.bindings[bindingIndex];
        foreach(InputBinding binding in action.actionMap.bindings) {
            if(binding.action != newBinding.action && binding.effectivePath == newBinding.effectivePath) {
                Debug.Log("Duplicate binding found " + newBinding.effectivePath);
                return true;
            }
        }
        return false;
    }

    public Button GetButton() {
        return button;
    }

    /// <summary>
    /// A device change can switch bindingMask, so the binding index, label and save key are
    /// recomputed. The saved value for the new device is then loaded, or the current binding is
    /// saved as its default.
    /// </summary>
    private void OnInputChanged(OnInputChanged eventData) {
        InitRebindKey();

        string rebinds = PlayerPrefs.GetString("rebind_" + bindingMask + id.ToString(), string.Empty);
        if (string.IsNullOrEmpty(rebinds)) {

            if(compositeBinding != "") {
                SaveRebind(actions[0].action.bindings[compositeIndex].effectivePath);
            } else {
                SaveRebind(actions[0].action.bindings[bindingIndex].effectivePath.Split('/', 2)[1]);
            }            
        } else {
            LoadRebind(rebinds);
        }
    }
}
