/*
 * Maps abstract input interactions to the glyph or key label shown in prompts. One list per device
 * (mouse and keyboard, Xbox, PS4 and Switch) pairs each interaction with a sprite and an optional
 * text label. SetButtonAndSpriteOfInput rewrites those entries when a binding changes, and the
 * getters read them back for the device the input manager reports as preferred. Keyboard keys
 * without a dedicated sprite are drawn on the blank key sprite with the label over it, which is
 * why GetButtonDependingOnInputType returns text only then. TranslateKey turns raw control names
 * into display labels.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;
using Localization;

public class InputSprites : MonoBehaviour
{
    /// <summary>
    /// Fetched in Awake; controller lookups ask it for the preferred controller at call time, so
    /// changing pads changes results without rebuilding the lists.
    /// </summary>
    private InputManager input;

    [SerializeField] private SpriteGallery spriteGallery;
    [SerializeField] private InputTranslations translations;

    /// <summary>
    /// Searched linearly by interaction: the getters return the first matching entry, while the
    /// setters update every matching entry.
    /// </summary>
    [SerializeField] private List<InputActionSprite> mkUI;
    [SerializeField] private List<InputActionSprite> xboxUI;
    [SerializeField] private List<InputActionSprite> ps4UI;
    [SerializeField] private List<InputActionSprite> switchUI;

    private void Awake()
    {
        input = AppController.Instance.GetInputManager();
    }

    /// <summary>
    /// Returns the stored label only for a mouse-and-keyboard entry drawn on the blank key or with
    /// no sprite. An entry with a dedicated sprite (mouse buttons, space), a controller request, or
    /// an interaction not in the list gives null.
    /// </summary>
    public string GetButtonDependingOnInputType(InputInteraction interaction, bool controller)
    {
        if (!controller)
        {
            for (int i = 0; i < mkUI.Count; i++)
            {
                if (mkUI[i].interaction == interaction)
                {
                    // The label is meant to be printed over the blank key image, so it is returned
                    // only when that image, or no image, is shown.
                    if (mkUI[i].sprite == spriteGallery.emptyKey || mkUI[i].sprite == null)
                    {
                        return mkUI[i].button;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The argument order differs from the keyboard setter: translatedButton comes before
    /// buttonName here and after it there.
    /// </summary>
    public void SetButtonAndSpriteOfInput(InputInteraction interaction, bool controller, string translatedButton, string buttonName)
    {
        if (!controller)
        {
            // The raw button name chooses the sprite; the translated text is only stored as the
            // label.
            SetButtonAndSpriteOfKeyboard(interaction, buttonName, translatedButton);
        }
        else
        {
            SetButtonAndSpriteOfController(interaction, buttonName);
        }
    }

    private void SetButtonAndSpriteOfKeyboard(InputInteraction interaction, string newButton, string translatedButton)
    {
        for (int i = 0; i < mkUI.Count; i++)
        {
            if (mkUI[i].interaction == interaction)
            {
                // Set Button depending if it is spacebar, right/left mouse or character.
                if (newButton != null)
                {
                    // Mouse buttons and space get their own sprites and no label. Any other key,
                    // such as "Q", gets the blank key sprite with translatedButton as its label,
                    // and a null name falls back to the same labelled blank key.
                    switch (newButton)
                    {
                        case "Left Button":
                            mkUI[i].button = null;
                            mkUI[i].sprite = spriteGallery.leftMouse;
                            break;
                        case "Right Button":
                            mkUI[i].button = null;
                            mkUI[i].sprite = spriteGallery.rightMouse;
                            break;
                        case "Space":
                            mkUI[i].button = null;
                            mkUI[i].sprite = spriteGallery.space;
                            break;
                        default:
                            mkUI[i].button = translatedButton;
                            mkUI[i].sprite = spriteGallery.emptyKey;
                            break;
                    }
                }
                else
                {
                    mkUI[i].button = translatedButton;
                    mkUI[i].sprite = spriteGallery.emptyKey;
                }
            }
        }
    }

    private void SetButtonAndSpriteOfController(InputInteraction interaction, string newButton)
    {
        // These defaults remain when the preferred controller matches none of the cases below; the
        // loop then walks an empty list and nothing changes.
        List<InputActionSprite> spriteList = new List<InputActionSprite>();
        SpritesController spriteByIntendifider = new SpritesController();

        ControllerType controller = input.GetPreferedController();

        // SET LIST TO USE AND SPRITE IDENTIFIER
        switch (controller)
        {
            case ControllerType.XBOX:
                // spriteList refers to the field's own list, so the loop edits the stored entries
                // in place, and the assignments after the loop put back the same reference.
                spriteList = xboxUI;
                spriteByIntendifider = spriteGallery.xbox;
                break;
            case ControllerType.PS4:
                spriteList = ps4UI;
                spriteByIntendifider = spriteGallery.ps4;
                break;
            case ControllerType.Switch:
                spriteList = switchUI;
                spriteByIntendifider = spriteGallery.switchPro;
                break;
        }

        for (int i = 0; i < spriteList.Count; i++)
        {
            if (spriteList[i].interaction == interaction)
            {
                if (newButton != null)
                {
                    // Face, shoulder, trigger and stick names pick the matching sprite from the
                    // active pad's set. Names are physical positions, so "Button South" resolves
                    // to whatever glyph that pad's set holds for the south button.
                    switch (newButton)
                    {
                        // South: A / X
                        case "Button South":
                            spriteList[i].sprite = spriteByIntendifider.buttonSouth;
                            break;
                        // North: Y / Δ
                        case "Button North":
                            spriteList[i].sprite = spriteByIntendifider.buttonNorth;
                            break;
                        // West: X / □
                        case "Button West":
                            spriteList[i].sprite = spriteByIntendifider.buttonWest;
                            break;
                        // East: B / O 
                        case "Button East":
                            spriteList[i].sprite = spriteByIntendifider.buttonEast;
                            break;
                        case "Left Shoulder":
                            spriteList[i].sprite = spriteByIntendifider.leftShoulder;
                            break;
                        case "Right Shoulder":
                            spriteList[i].sprite = spriteByIntendifider.rightShoulder;
                            break;
                        case "Left Trigger":
                            spriteList[i].sprite = spriteByIntendifider.leftTrigger;
                            break;
                        case "Right Trigger":
                            spriteList[i].sprite = spriteByIntendifider.rightTrigger;
                            break;
                        case "Left Stick":
                            spriteList[i].sprite = spriteByIntendifider.leftStick;
                            break;
                        case "Right Stick":
                            spriteList[i].sprite = spriteByIntendifider.rightStick;
                            break;
                        default:
                            // Any unrecognised name, like a null one below, is shown as the blank
                            // key.
                            spriteList[i].sprite = spriteGallery.emptyKey;
                            break;
                    }
                }
                else
                {
                    spriteList[i].sprite = spriteGallery.emptyKey;
                }

                // Controller entries have their label cleared, so only the sprite describes the
                // binding.
                spriteList[i].button = null;
            }
        }

        if (input.GetPreferedController() == ControllerType.XBOX)
        {
            xboxUI = spriteList;
        }
        else if (input.GetPreferedController() == ControllerType.PS4)
        {
            ps4UI = spriteList;
        }
        else if (input.GetPreferedController() == ControllerType.Switch)
        {
            switchUI = spriteList;
        }
    }

    /// <summary>
    /// Keyboard lookups substitute the blank key when no sprite is set; controller lookups return
    /// the stored sprite, which may be null.
    /// </summary>
    public Sprite GetSpriteDependingOnInputType(InputInteraction interaction, bool controller)
    {
        if (!controller)
        {
            return GetMouseKeyboardSprite(interaction);
        }
        else
        {
            return GetControllerSprite(interaction);
        }
    }

    /// <summary>
    /// Stick sprites come straight from the gallery rather than from the editable lists, so
    /// rebinding does not affect them; an unrecognised controller type gives null.
    /// </summary>
    public Sprite GetRightJoystickSprite()
    {
        ControllerType controller = input.GetPreferedController();

        switch (controller)
        {
            case ControllerType.XBOX:
                return spriteGallery.xbox.rightStick;
            case ControllerType.PS4:
                return spriteGallery.ps4.rightStick;
            case ControllerType.Switch:
                return spriteGallery.switchPro.rightStick;
        }

        return null;
    }

    /// <summary>
    /// Same lookup as GetRightJoystickSprite for the left stick, also returning null for an
    /// unrecognised controller type.
    /// </summary>
    public Sprite GetLeftJoystickSprite()
    {
        ControllerType controller = input.GetPreferedController();

        switch (controller)
        {
            case ControllerType.XBOX:
                return spriteGallery.xbox.leftStick;
            case ControllerType.PS4:
                return spriteGallery.ps4.leftStick;
            case ControllerType.Switch:
                return spriteGallery.switchPro.leftStick;
        }

        return null;
    }

    private Sprite GetMouseKeyboardSprite(InputInteraction interaction)
    {
        for (int i = 0; i < mkUI.Count; i++)
        {
            if (mkUI[i].interaction == interaction)
            {
                // Unity's implicit bool on Object treats a missing or destroyed sprite as false,
                // and either case shows the blank key.
                return !mkUI[i].sprite ? spriteGallery.emptyKey : mkUI[i].sprite;
            }
        }

        return null;
    }

    /// <summary>
    /// Searches only the preferred controller's list; an interaction not in it, or an unrecognised
    /// controller type, returns null.
    /// </summary>
    private Sprite GetControllerSprite(InputInteraction interaction)
    {
        ControllerType controller = input.GetPreferedController();

        switch (controller)
        {
            case ControllerType.XBOX:
                for (int i = 0; i < xboxUI.Count; i++)
                {
                    if (xboxUI[i].interaction == interaction)
                    {
                        return xboxUI[i].sprite;
                    }
                }
                break;
            case ControllerType.PS4:
                for (int i = 0; i < ps4UI.Count; i++)
                {
                    if (ps4UI[i].interaction == interaction)
                    {
                        return ps4UI[i].sprite;
                    }
                }
                break;
            case ControllerType.Switch:
                for (int i = 0; i < switchUI.Count; i++)
                {
                    if (switchUI[i].interaction == interaction)
                    {
                        return switchUI[i].sprite;
                    }
                }
                break;
        }

        return null;
    }

    /// <summary>
    /// Keyboard and mouse names resolve to the inspector-set strings in translations, and both Alt
    /// keys share one string. Controller names resolve to fixed letters whatever the pad, so
    /// "Button South" gives "A". Anything else is returned unchanged, so "Q" stays "Q".
    /// </summary>
    public string TranslateKey(string button)
    {
        switch (button)
        {
            case "Space":
                return translations.spacebar;
            case "Left Button":
                return translations.leftMouse;
            case "Right Button":
                return translations.rightMouse;
            case "Middle Button":
                return translations.centralMouse;
            case "Right Shift":
                return translations.rightShift;
            case "Left Shift":
                return translations.leftShift;
            case "Right Control":
                return translations.rightControl;
            case "Left Control":
                return translations.leftControl;
            case "Up Arrow":
                return translations.arrowUp;
            case "Down Arrow":
                return translations.arrowDown;
            case "Left Arrow":
                return translations.arrowLeft;
            case "Right Arrow":
                return translations.arrowRight;
            case "Left Alt":
                return translations.alt;
            case "Right Alt":
                return translations.alt;
            case "Enter":
                return translations.enter;
            case "Tab":
                return translations.tab;
        }

        // Controller:
        switch (button)
        {
            case "Left Shoulder":
                return "LB";
            case "Right Shoulder":
                return "RB";
            case "Left Trigger":
                return "LT";
            case "Right Trigger":
                return "RT";
            case "Button South":
                return "A";
            case "Button North":
                return "Y";
            case "Button East":
                return "B";
            case "Button West":
                return "X";
        }

        return button;
    }

    /// <summary>
    /// Shared images: the blank key, the mouse buttons and space for keyboard prompts, plus one
    /// SpritesController set per supported pad.
    /// </summary>
    [System.Serializable]
    private class SpriteGallery
    {
        [Header("MOUSE & KEYBOARD")]
        public Sprite emptyKey;
        public Sprite rightMouse;
        public Sprite leftMouse;
        public Sprite space;
        [SerializeField] public SpritesController xbox;
        [SerializeField] public SpritesController ps4;
        [SerializeField] public SpritesController switchPro;
    }

    [System.Serializable]
    public class SpritesController
    {
        public Sprite buttonSouth;
        public Sprite buttonNorth;
        public Sprite buttonWest;
        public Sprite buttonEast;

        public Sprite leftShoulder;
        public Sprite rightShoulder;
        public Sprite leftTrigger;
        public Sprite rightTrigger;
        public Sprite start;
        public Sprite select;
        public Sprite leftStick;
        public Sprite rightStick;
    }

    /// <summary>
    /// Display strings returned by TranslateKey for named keys and mouse buttons, set in the
    /// inspector.
    /// </summary>
    [System.Serializable]
    private class InputTranslations
    {
        public string spacebar;
        public string rightMouse;
        public string leftMouse;
        public string centralMouse;
        public string rightShift;
        public string leftShift;
        public string rightControl;
        public string leftControl;
        public string arrowUp;
        public string arrowDown;
        public string arrowLeft;
        public string arrowRight;
        public string alt;
        public string enter;
        public string tab;
    }

    /// <summary>
    /// One binding's display data: the interaction it belongs to, a text label used for keyboard
    /// keys drawn on the blank key, and the sprite.
    /// </summary>
    [System.Serializable]
    private class InputActionSprite
    {
        public InputInteraction interaction;
        public string button;
        public Sprite sprite;
    }
}
