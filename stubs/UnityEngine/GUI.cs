// Stand-in for Unity (UnityEngine, IMGUI): immediate-mode drawing; nothing is drawn, label texts are kept for the host.
namespace UnityEngine
{
    /// <summary>
    /// Immediate-mode GUI calls, made from OnGUI.
    /// </summary>
    public static class GUI
    {
        /// <summary>
        /// Draws a label in the rectangle; nothing is shown, the host reads the text in Engine.Labels.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Engine.Labels.Add(text);
        }
    }
}
