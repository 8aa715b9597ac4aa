// Stand-in for TextMesh Pro (TMPro): a font asset; no glyphs, it only names the font.
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// A font asset that texts are given.
    /// </summary>
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
