// Stand-in for Unity Input System (InputBinding): one binding of an action to a control path, with its override.
using System;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// A binding: control path, optional override path, groups (control schemes, ';'-separated) and composite flags.
    /// Used as a mask in ApplyBindingOverride (groups).
    /// </summary>
    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        /// <summary>The override when one is set, else the path.</summary>
        public string effectivePath => overridePath ?? path;

        internal bool InGroup(string group)
        {
            if (string.IsNullOrEmpty(groups)) return false;
            foreach (string g in groups.Split(';'))
            {
                if (string.Equals(g.Trim(), group, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>Group match of a binding mask: one of the mask's groups is among this binding's.</summary>
        internal bool InAnyGroupOf(string maskGroups)
        {
            if (string.IsNullOrEmpty(maskGroups)) return true;
            foreach (string g in maskGroups.Split(';'))
            {
                if (InGroup(g.Trim())) return true;
            }
            return false;
        }
    }
}
