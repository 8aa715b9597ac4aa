// Stand-in for TextMesh Pro (TMPro): the base of the TextMesh Pro texts; keeps string and font.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// A text holding a string (rich-text tags kept as written) and a font asset.
    /// </summary>
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private TMP_FontAsset m_fontAsset;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set => m_fontAsset = value;
        }

        public void SetText(string sourceText) => text = sourceText;
    }
}
