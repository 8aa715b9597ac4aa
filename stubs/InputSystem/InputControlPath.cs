// Stand-in for Unity Input System (InputControlPath): control paths turned into display names.
using System.Text;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Display names of control paths: "&lt;Keyboard&gt;/leftShift" reads "Left Shift [Keyboard]", or "Left Shift"
    /// without the device.
    /// </summary>
    public static class InputControlPath
    {
        [System.Flags]
        public enum HumanReadableStringOptions
        {
            None = 0,
            OmitDevice = 2
        }

        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            int slash = path.IndexOf('/');
            if (slash < 0) return Humanize(path);
            string device = path.Substring(0, slash).Trim('<', '>');
            string[] parts = path.Substring(slash + 1).Split('/');
            for (int i = 0; i < parts.Length; i++) parts[i] = Humanize(parts[i]);
            string control = string.Join("/", parts);
            return (options & HumanReadableStringOptions.OmitDevice) != 0 ? control : control + " [" + device + "]";
        }

        /// <summary>"buttonSouth" reads "Button South".</summary>
        private static string Humanize(string name)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (i == 0) c = char.ToUpperInvariant(c);
                else if (char.IsUpper(c) && !char.IsUpper(name[i - 1])) text.Append(' ');
                text.Append(c);
            }
            return text.ToString();
        }
    }
}
