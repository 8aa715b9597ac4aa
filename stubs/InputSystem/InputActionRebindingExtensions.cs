// Stand-in for Unity Input System (InputActionRebindingExtensions): binding overrides and interactive rebinding.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Binding lookups and overrides on actions and maps, and the interactive rebinding operation, which
    /// takes the control the host sends (Engine.Input.SendControl).
    /// </summary>
    public static class InputActionRebindingExtensions
    {
        /// <summary>Index in action.bindings of the first binding in the group (and with the path, when given); -1 if none.</summary>
        public static int GetBindingIndex(this InputAction action, string group = null, string path = null)
        {
            for (int i = 0; i < action.m_Bindings.Length; i++)
            {
                InputBinding binding = action.m_Bindings[i];
                if ((group == null || binding.InAnyGroupOf(group)) && (path == null || string.Equals(binding.path, path, StringComparison.OrdinalIgnoreCase))) return i;
            }
            return -1;
        }

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            action.m_Bindings[bindingIndex].overridePath = path;
        }

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, InputBinding bindingOverride)
        {
            action.m_Bindings[bindingIndex].overridePath = bindingOverride.overridePath;
        }

        /// <summary>Overrides every binding of the action that the mask's groups match.</summary>
        public static void ApplyBindingOverride(this InputAction action, InputBinding bindingOverride)
        {
            for (int i = 0; i < action.m_Bindings.Length; i++)
            {
                if (action.m_Bindings[i].InAnyGroupOf(bindingOverride.groups)) action.m_Bindings[i].overridePath = bindingOverride.overridePath;
            }
        }

        public static void RemoveAllBindingOverrides(this InputActionMap actionMap)
        {
            foreach (InputAction action in actionMap.m_Actions)
            {
                for (int i = 0; i < action.m_Bindings.Length; i++) action.m_Bindings[i].overridePath = null;
            }
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            return new RebindingOperation(action, bindingIndex);
        }

        /// <summary>
        /// Waits, once started, for a control from the host. A control that is not excluded becomes the
        /// candidate; after the OnMatchWaitForAnother time (realtime) without a newer one, it is written as
        /// the binding's override and OnComplete is called.
        /// </summary>
        public sealed class RebindingOperation : IDisposable
        {
            private readonly InputAction m_Action;
            private readonly int m_BindingIndex;
            private readonly List<string> m_Excluded = new List<string>();
            private float m_Wait;
            private Action<RebindingOperation> m_OnComplete;
            private string m_Candidate;
            private float m_MatchTime;

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                m_Action = action;
                m_BindingIndex = bindingIndex < 0 ? 0 : bindingIndex;
            }

            public RebindingOperation WithControlsExcluding(string path)
            {
                m_Excluded.Add(path);
                return this;
            }

            public RebindingOperation OnMatchWaitForAnother(float seconds)
            {
                m_Wait = seconds;
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                m_OnComplete = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                if (!EngineInput.rebinds.Contains(this)) EngineInput.rebinds.Add(this);
                return this;
            }

            public void Dispose()
            {
                EngineInput.rebinds.Remove(this);
            }

            /// <summary>The host sent a control; false when this operation excludes it.</summary>
            internal bool Offer(string path)
            {
                foreach (string excluded in m_Excluded)
                {
                    if (Covers(excluded, path)) return false;
                }
                m_Candidate = path;
                m_MatchTime = Time.realtimeSinceStartup;
                if (m_Wait <= 0f) Complete();
                return true;
            }

            internal void Tick()
            {
                if (m_Candidate != null && Time.realtimeSinceStartup - m_MatchTime >= m_Wait) Complete();
            }

            private void Complete()
            {
                EngineInput.rebinds.Remove(this);
                m_Action.ApplyBindingOverride(m_BindingIndex, m_Candidate);
                m_Candidate = null;
                m_OnComplete?.Invoke(this);
            }

            /// <summary>Whether an exclusion path ("Mouse", "&lt;Mouse&gt;", "&lt;Mouse&gt;/leftButton") covers a control path.</summary>
            private static bool Covers(string pattern, string path)
            {
                string p = pattern.Replace("<", "").Replace(">", "").ToLowerInvariant();
                string c = path.Replace("<", "").Replace(">", "").ToLowerInvariant();
                return c == p || c.StartsWith(p + "/");
            }
        }
    }
}
