// Stand-in for Unity (UnityEngine): colour to HTML hex text.
namespace UnityEngine
{
    /// <summary>
    /// Converts colours to HTML hex strings.
    /// </summary>
    public static class ColorUtility
    {
        /// <summary>"RRGGBB" in upper-case hex.</summary>
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return $"{c.r:X2}{c.g:X2}{c.b:X2}";
        }
    }
}
