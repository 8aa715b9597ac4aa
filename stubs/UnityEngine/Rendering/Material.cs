// Stand-in for Unity (UnityEngine): materials and global shader values as named numbers and colours; no shading.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the float and colour properties set on it. color is the "_Color" property.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public Material()
        {
        }

        /// <summary>
        /// A copy of the source's name and properties.
        /// </summary>
        public Material(Material source)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;

        public void SetColor(string name, Color value) => colors[name] = value;

        public Color GetColor(string name) => colors.TryGetValue(name, out Color value) ? value : Color.white;

        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
    }

    /// <summary>
    /// Global shader values, kept until the engine is reset.
    /// </summary>
    public static class Shader
    {
        private static readonly Dictionary<string, float> globalFloats = new Dictionary<string, float>();
        private static readonly Dictionary<string, Vector3> globalVectors = new Dictionary<string, Vector3>();

        public static void SetGlobalFloat(string name, float value)
        {
            globalFloats[name] = value;
        }

        public static float GetGlobalFloat(string name) => globalFloats.TryGetValue(name, out float value) ? value : 0f;

        /// <summary>
        /// Unity takes a Vector4; the caller passes a position.
        /// </summary>
        public static void SetGlobalVector(string name, Vector3 value)
        {
            globalVectors[name] = value;
        }

        internal static void Reset()
        {
            globalFloats.Clear();
            globalVectors.Clear();
        }
    }
}
