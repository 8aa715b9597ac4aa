// Stand-in for Unity (UnityEngine): 3D text mesh; keeps its text and size, draws nothing.
namespace UnityEngine
{
    /// <summary>World-space text.</summary>
    public class TextMesh : Component
    {
        public string text;
        public int fontSize;
        public Color color = Color.white;
    }
}
