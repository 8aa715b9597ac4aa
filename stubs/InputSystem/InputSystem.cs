// Stand-in for Unity Input System (InputSystem static): the device list and the after-update callback.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Devices added and removed, and onAfterUpdate, called at the start of every frame (the input update).
    /// Adding a gamepad makes it Gamepad.current.
    /// </summary>
    public static class InputSystem
    {
        internal static readonly List<InputDevice> devices = new List<InputDevice>();
        private static Action s_AfterUpdate;

        public static event Action onAfterUpdate
        {
            add
            {
                s_AfterUpdate += value;
            }
            remove => s_AfterUpdate -= value;
        }

        /// <summary>A new device of the layout: a Mouse or Gamepad when the layout names one.</summary>
        public static InputDevice AddDevice(string layout)
        {
            InputDevice device = layout.Contains("Mouse") ? new Mouse() : layout.Contains("Gamepad") ? new Gamepad() : new InputDevice();
            device.m_Name = layout;
            AddDevice(device);
            return device;
        }

        public static void AddDevice(InputDevice device)
        {
            if (device.added) throw new InvalidOperationException("Device '" + device.m_Name + "' has already been added");
            devices.Add(device);
            device.added = true;
            if (device is Gamepad gamepad) Gamepad.current = gamepad;
        }

        public static void RemoveDevice(InputDevice device)
        {
            devices.Remove(device);
            device.added = false;
            if (Gamepad.current == device) Gamepad.current = devices.FindLast(d => d is Gamepad) as Gamepad;
        }

        internal static void Update() => s_AfterUpdate?.Invoke();

        internal static void Reset()
        {
            foreach (InputDevice device in devices) device.added = false;
            devices.Clear();
            s_AfterUpdate = null;
            Gamepad.current = null;
        }
    }
}
