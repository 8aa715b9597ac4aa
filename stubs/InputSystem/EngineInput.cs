// Stand-in for Unity (the host's input devices): what the start and the tests press, move and send.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using InputSys = UnityEngine.InputSystem.InputSystem;

namespace UnityEngine
{
    /// <summary>
    /// The host's hand on the input, reached as Engine.Input. Input System actions are driven by "Map/Action",
    /// by bare action name (every map) or by control path ("&lt;Keyboard&gt;/space": every action bound to it in the
    /// control scheme in use, after rebinds; a control also presses its legacy key); only enabled actions answer.
    /// Legacy keys, axes and the mouse position feed UnityEngine.Input; key-down/up flags last until the end of the
    /// next frame.
    /// </summary>
    public class EngineInput
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Vector3 mouse;
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> rebinds = new List<InputActionRebindingExtensions.RebindingOperation>();
        private static readonly List<InputActionAsset> assets = new List<InputActionAsset>();
        private static readonly HashSet<string> heldPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<Action> afterNextFrame = new List<Action>();

        /// <summary>Presses a button: started, then performed. False when no enabled action answered.</summary>
        public bool Press(string actionOrPath) => Drive(actionOrPath, new Vector2(1f, 0f));

        /// <summary>Releases: canceled when the action was in progress.</summary>
        public bool Release(string actionOrPath) => Drive(actionOrPath, Vector2.zero);

        /// <summary>Sets a value (stick, axis): performed on each change, canceled when set back to zero.</summary>
        public bool Set(string actionOrPath, float x, float y = 0f) => Drive(actionOrPath, new Vector2(x, y));

        /// <summary>A legacy key or mouse button (KeyCode.Mouse0...) goes down or up.</summary>
        public void Key(KeyCode key, bool isDown) => SetKey(key, isDown);

        private static void SetKey(KeyCode key, bool isDown)
        {
            if (isDown && held.Add(key)) down.Add(key);
            else if (!isDown && held.Remove(key)) up.Add(key);
        }

        /// <summary>A legacy named axis ("Horizontal", "Mouse ScrollWheel", "Aim Horizontal"...).</summary>
        public void Axis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        public void MousePosition(Vector3 position)
        {
            mouse = position;
        }

        /// <summary>Whether an interactive rebinding is waiting for a control.</summary>
        public bool Rebinding => rebinds.Count > 0;

        /// <summary>Sends a control ("&lt;Keyboard&gt;/k") to the waiting rebinding; false if none took it.</summary>
        public bool SendControl(string path)
        {
            bool taken = false;
            foreach (InputActionRebindingExtensions.RebindingOperation operation in rebinds.ToArray()) taken |= operation.Offer(path);
            return taken;
        }

        /// <summary>
        /// The player picks up a device, "Gamepad" or "Keyboard": a gamepad is connected if none is, and that
        /// device's legacy axis ("Controller Horizontal" or "Horizontal") moves during the next frame.
        /// </summary>
        public void UseDevice(string device)
        {
            bool gamepad = device.IndexOf("Gamepad", StringComparison.OrdinalIgnoreCase) >= 0;
            if (gamepad && Gamepad.current == null) InputSys.AddDevice(new Gamepad());
            string axis = gamepad ? "Controller Horizontal" : "Horizontal";
            axes[axis] = 1f;
            afterNextFrame.Add(() => axes.Remove(axis));
        }

        public void DisconnectGamepad()
        {
            if (Gamepad.current != null) InputSys.RemoveDevice(Gamepad.current);
        }

        /// <summary>The current gamepad's rumble motor speeds (low, high frequency); zero without a gamepad.</summary>
        public Vector2 GamepadMotorSpeeds => Gamepad.current == null ? Vector2.zero : new Vector2(Gamepad.current.m_LowFrequency, Gamepad.current.m_HighFrequency);

        internal static void Register(InputActionAsset asset)
        {
            assets.Add(asset);
        }

        private static bool Drive(string name, Vector2 value)
        {
            bool answered = false;
            if (!name.StartsWith("<"))
            {
                foreach (InputAction action in Named(name)) answered |= action.Drive(value);
                return answered;
            }
            if (value.x != 0f || value.y != 0f) heldPaths.Add(name);
            else heldPaths.Remove(name);
            if (LegacyKey(name) is KeyCode key) SetKey(key, value.x != 0f || value.y != 0f);
            if (Gamepad.current != null && name.StartsWith("<Gamepad>/", StringComparison.OrdinalIgnoreCase)
                && Gamepad.current.m_Controls.TryGetValue(name.Substring(10), out InputControl control))
            {
                control.Write(value);
            }
            foreach (InputAction action in Named(null))
            {
                InputBinding[] bindings = action.m_Bindings;
                for (int i = 0; i < bindings.Length; i++)
                {
                    if (bindings[i].isComposite || !string.Equals(bindings[i].effectivePath, name, StringComparison.OrdinalIgnoreCase)
                        || !action.m_ActionMap.m_Asset.InScheme(bindings[i])) continue;
                    answered |= action.Drive(bindings[i].isPartOfComposite ? Composite(bindings, i) : value);
                    break;
                }
            }
            return answered;
        }

        /// <summary>
        /// The legacy key a control also presses: a keyboard key by its name ("&lt;Keyboard&gt;/space": Space), Enter as
        /// Return, the mouse buttons, and the gamepad buttons as the joystick buttons of an Xbox pad in Unity.
        /// </summary>
        private static KeyCode? LegacyKey(string path)
        {
            if (pathKeys.TryGetValue(path, out KeyCode key)) return key;
            const string keyboard = "<Keyboard>/";
            bool named = path.StartsWith(keyboard, StringComparison.OrdinalIgnoreCase)
                && Enum.TryParse(path.Substring(keyboard.Length), true, out key) && Enum.IsDefined(key);
            return named ? key : null;
        }

        private static readonly Dictionary<string, KeyCode> pathKeys = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase)
        {
            { "<Keyboard>/enter", KeyCode.Return }, { "<Mouse>/leftButton", KeyCode.Mouse0 }, { "<Mouse>/rightButton", KeyCode.Mouse1 },
            { "<Gamepad>/buttonSouth", KeyCode.JoystickButton0 }, { "<Gamepad>/buttonEast", KeyCode.JoystickButton1 },
            { "<Gamepad>/buttonWest", KeyCode.JoystickButton2 }, { "<Gamepad>/buttonNorth", KeyCode.JoystickButton3 },
            { "<Gamepad>/leftShoulder", KeyCode.JoystickButton4 }, { "<Gamepad>/rightShoulder", KeyCode.JoystickButton5 },
            { "<Gamepad>/select", KeyCode.JoystickButton6 }, { "<Gamepad>/start", KeyCode.JoystickButton7 }
        };

        /// <summary>Live actions: by "Map/Action", by action name in every map, or all of them (null).</summary>
        private static List<InputAction> Named(string name)
        {
            int slash = name?.IndexOf('/') ?? -1;
            List<InputAction> found = new List<InputAction>();
            foreach (InputActionAsset asset in assets)
            {
                if (asset == null) continue;
                foreach (InputActionMap map in asset.m_Maps)
                {
                    if (slash >= 0 && !string.Equals(map.m_Name, name.Substring(0, slash), StringComparison.OrdinalIgnoreCase)) continue;
                    foreach (InputAction action in map.m_Actions)
                    {
                        if (name == null || string.Equals(action.m_Name, name.Substring(slash + 1), StringComparison.OrdinalIgnoreCase)) found.Add(action);
                    }
                }
            }
            return found;
        }

        /// <summary>A 2D vector composite's value from the held paths of its up/down/left/right parts.</summary>
        private static Vector2 Composite(InputBinding[] bindings, int part)
        {
            int first = part;
            while (first > 0 && bindings[first - 1].isPartOfComposite) first--;
            Vector2 value = Vector2.zero;
            for (int i = first; i < bindings.Length && bindings[i].isPartOfComposite; i++)
            {
                if (!heldPaths.Contains(bindings[i].effectivePath ?? "")) continue;
                switch (bindings[i].name)
                {
                    case "up": value.y += 1f; break;
                    case "down": value.y -= 1f; break;
                    case "left": value.x -= 1f; break;
                    case "right": value.x += 1f; break;
                }
            }
            return value;
        }

        internal static void BeforeFrame() => InputSys.Update();

        internal static void AfterFrame()
        {
            down.Clear();
            up.Clear();
            Action[] pending = afterNextFrame.ToArray();
            afterNextFrame.Clear();
            foreach (Action action in pending) action();
            foreach (InputActionRebindingExtensions.RebindingOperation operation in rebinds.ToArray()) operation.Tick();
        }

        internal static void Reset()
        {
            held.Clear();
            down.Clear();
            up.Clear();
            axes.Clear();
            mouse = Vector3.zero;
            rebinds.Clear();
            assets.Clear();
            heldPaths.Clear();
            afterNextFrame.Clear();
            Cursor.Reset();
            InputSys.Reset();
        }
    }
}
