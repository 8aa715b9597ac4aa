// Stand-in for Unity Input System (InputControl, InputDevice, Gamepad, Mouse): devices and controls keeping values.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    /// <summary>A control of a device; the host writes it by path ("&lt;Gamepad&gt;/leftStick").</summary>
    public class InputControl
    {
        internal virtual void Write(Vector2 value)
        {
        }
    }

    /// <summary>A control with a value of the given type.</summary>
    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal TValue m_Value;

        public TValue ReadValue() => m_Value;
    }

    /// <summary>A device: its controls by name and whether it is added to the system.</summary>
    public class InputDevice : InputControl
    {
        internal string m_Name;
        internal readonly Dictionary<string, InputControl> m_Controls = new Dictionary<string, InputControl>(System.StringComparer.OrdinalIgnoreCase);

        public bool added { get; internal set; }
    }

    /// <summary>A gamepad: left stick, south button and the rumble motors' speeds.</summary>
    public class Gamepad : InputDevice
    {
        internal float m_LowFrequency;
        internal float m_HighFrequency;

        public Gamepad()
        {
            m_Name = "Gamepad";
            m_Controls["leftStick"] = leftStick;
            m_Controls["buttonSouth"] = buttonSouth;
        }

        public static Gamepad current { get; internal set; }

        public StickControl leftStick { get; } = new StickControl();

        public ButtonControl buttonSouth { get; } = new ButtonControl();

        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            m_LowFrequency = lowFrequency;
            m_HighFrequency = highFrequency;
        }

        public void ResetHaptics()
        {
            m_LowFrequency = 0f;
            m_HighFrequency = 0f;
        }
    }

    /// <summary>A mouse: position, delta and the button bits of its state.</summary>
    public class Mouse : InputDevice
    {
        internal ushort m_Buttons;

        public Mouse()
        {
            m_Name = "Mouse";
            m_Controls["position"] = position;
            m_Controls["delta"] = delta;
        }

        public Vector2Control position { get; } = new Vector2Control();

        public Vector2Control delta { get; } = new Vector2Control();

        public void CopyState<TState>(out TState state) where TState : struct
        {
            object copy = new MouseState { position = position.m_Value, delta = delta.m_Value, buttons = m_Buttons };
            state = copy is TState result ? result : default;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A button; pressed at half travel or more.</summary>
    public class ButtonControl : InputControl<float>
    {
        public bool IsPressed() => m_Value >= 0.5f;

        internal override void Write(Vector2 value) => m_Value = value.x;
    }

    /// <summary>A two-axis control.</summary>
    public class Vector2Control : InputControl<Vector2>
    {
        internal override void Write(Vector2 value) => m_Value = value;
    }

    /// <summary>A thumbstick.</summary>
    public class StickControl : Vector2Control
    {
    }
}
