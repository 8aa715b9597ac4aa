// Stand-in for Unity Input System (InputActionMap): a named set of actions enabled and disabled together.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// A map of actions ("Game", "Menu"...). Its actions answer only while it is enabled.
    /// </summary>
    public sealed class InputActionMap
    {
        internal string m_Name;
        internal InputAction[] m_Actions = Array.Empty<InputAction>();
        internal InputActionAsset m_Asset;
        internal bool m_Enabled;

        public string name => m_Name;

        /// <summary>Every binding of every action, in action order.</summary>
        public ReadOnlyArray<InputBinding> bindings
        {
            get
            {
                List<InputBinding> all = new List<InputBinding>();
                foreach (InputAction action in m_Actions) all.AddRange(action.m_Bindings);
                return new ReadOnlyArray<InputBinding>(all.ToArray());
            }
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            foreach (InputAction action in m_Actions)
            {
                if (string.Equals(action.m_Name, actionNameOrId, StringComparison.OrdinalIgnoreCase)) return action;
            }
            if (throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + m_Name + "'");
            return null;
        }

        public void Enable()
        {
            m_Enabled = true;
        }

        /// <summary>Disables the map; actions in progress are canceled first.</summary>
        public void Disable()
        {
            if (!m_Enabled) return;
            foreach (InputAction action in m_Actions) action.Cancel();
            m_Enabled = false;
        }
    }
}
