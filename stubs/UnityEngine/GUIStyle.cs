// Stand-in for Unity (UnityEngine, IMGUI): a text style; keeps alignment, font size and text colour.
namespace UnityEngine
{
    /// <summary>
    /// Look of an immediate-mode GUI label.
    /// </summary>
    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }

        public int fontSize { get; set; }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    /// <summary>
    /// Look of a GUIStyle in one state.
    /// </summary>
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }
}
