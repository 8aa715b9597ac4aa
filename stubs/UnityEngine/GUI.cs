// Stand-in for Unity (UnityEngine, IMGUI): immediate-mode drawing; nothing is drawn.
namespace UnityEngine
{
    /// <summary>
    /// Immediate-mode GUI calls, made from OnGUI.
    /// </summary>
    public static class GUI
    {
        /// <summary>
        /// Draws a label in the rectangle; a draw call keeps no state and shows nothing here.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
        }
    }
}
