// Stand-in for Unity (UnityEngine.Cursor): keeps the system cursor's visibility and lock mode; nothing is shown.
namespace UnityEngine
{
    /// <summary>How the system cursor is held to the window.</summary>
    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    /// <summary>
    /// The system cursor's state as the code sets it; reset with the engine.
    /// </summary>
    public static class Cursor
    {
        private static bool s_Visible = true;
        private static CursorLockMode s_LockState;

        public static bool visible
        {
            get => s_Visible;
            set { s_Visible = value; }
        }

        public static CursorLockMode lockState
        {
            get => s_LockState;
            set { s_LockState = value; }
        }

        internal static void Reset()
        {
            s_Visible = true;
            s_LockState = CursorLockMode.None;
        }
    }
}
