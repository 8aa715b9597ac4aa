// Stand-in for Unity Input System (InputAction): an action with started/performed/canceled callbacks and a value.
using System;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    internal enum InputActionPhase
    {
        Waiting,
        Started,
        Performed,
        Canceled
    }

    /// <summary>
    /// An action of a map. It answers only while its map is enabled. A Button fires started and performed on
    /// press and canceled on release; a Value fires started on leaving zero, performed on every change and
    /// canceled on returning to zero. Disabling the map cancels an action in progress, as in Unity.
    /// </summary>
    public sealed class InputAction
    {
        internal string m_Name;
        internal string m_Type;
        internal InputBinding[] m_Bindings = Array.Empty<InputBinding>();
        internal InputActionMap m_ActionMap;
        private InputActionPhase m_Phase;
        private Vector2 m_Value;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputActionMap actionMap => m_ActionMap;

        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings);

        internal bool enabled => m_ActionMap != null && m_ActionMap.m_Enabled;

        /// <summary>The current value: Vector2 for sticks and composites, float for buttons and axes.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            object value = typeof(TValue) == typeof(float) ? m_Value.x : (object)m_Value;
            return value is TValue result ? result : default;
        }

        /// <summary>The host's actuation: drives the phases and callbacks. False while the action is disabled.</summary>
        internal bool Drive(Vector2 value)
        {
            if (!enabled) return false;
            m_Value = value;
            if (value.x != 0f || value.y != 0f)
            {
                bool waiting = m_Phase == InputActionPhase.Waiting;
                if (waiting) Fire(InputActionPhase.Started, started);
                if (waiting || m_Type != "Button") Fire(InputActionPhase.Performed, performed);
            }
            else if (m_Phase != InputActionPhase.Waiting)
            {
                Cancel();
            }
            return true;
        }

        /// <summary>Back to waiting with a zero value, firing canceled when the action was in progress.</summary>
        internal void Cancel()
        {
            m_Value = Vector2.zero;
            if (m_Phase == InputActionPhase.Waiting) return;
            Fire(InputActionPhase.Canceled, canceled);
            m_Phase = InputActionPhase.Waiting;
        }

        /// <summary>Calls each callback; one that throws is logged, as Unity does, and the others still run.</summary>
        private void Fire(InputActionPhase phase, Action<CallbackContext> callbacks)
        {
            m_Phase = phase;
            foreach (Action<CallbackContext> callback in callbacks?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try
                {
                    callback(new CallbackContext(phase));
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }

        /// <summary>
        /// What a callback is told: the phase the action went into.
        /// </summary>
        public struct CallbackContext
        {
            private readonly InputActionPhase m_Phase;

            internal CallbackContext(InputActionPhase phase)
            {
                m_Phase = phase;
            }

            public bool started => m_Phase == InputActionPhase.Started;
            public bool performed => m_Phase == InputActionPhase.Performed;
            public bool canceled => m_Phase == InputActionPhase.Canceled;
        }
    }
}
