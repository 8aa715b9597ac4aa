// Stand-in for Unity Input System (LowLevel: InputState, MouseState, MouseButton): writes device state directly.
namespace UnityEngine.InputSystem.LowLevel
{
    public enum MouseButton
    {
        Left,
        Right,
        Middle,
        Forward,
        Back
    }

    /// <summary>A mouse's raw state: position, delta and one bit per button.</summary>
    public struct MouseState
    {
        internal Vector2 position;
        internal Vector2 delta;
        internal ushort buttons;

        /// <summary>Sets or clears the button's bit in this state (and returns it).</summary>
        public MouseState WithButton(MouseButton button, bool state = true)
        {
            ushort bit = (ushort)(1 << (int)button);
            buttons = state ? (ushort)(buttons | bit) : (ushort)(buttons & ~bit);
            return this;
        }
    }

    /// <summary>Writes a control's value or a device's whole state.</summary>
    public static class InputState
    {
        public static void Change<TValue>(InputControl<TValue> control, TValue value) where TValue : struct
        {
            control.m_Value = value;
        }

        public static void Change(InputDevice device, MouseState state)
        {
            if (device is Mouse mouse)
            {
                mouse.position.m_Value = state.position;
                mouse.delta.m_Value = state.delta;
                mouse.m_Buttons = state.buttons;
            }
        }
    }
}
