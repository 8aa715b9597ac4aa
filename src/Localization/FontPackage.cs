using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Localization
{
    /// <summary>
    /// Fonts of one language, one per text style; Locale loads the package of the current language
    /// from Resources/Fonts.
    /// </summary>
    public class FontPackage : ScriptableObject
    {
        /// <summary>
        /// The font a text style is drawn with.
        /// </summary>
        [Serializable]
        public class StyleFont
        {
            public TextStyle style;
            public TMP_FontAsset font;
        }

        public List<StyleFont> fonts = new List<StyleFont>();

        /// <summary>
        /// A style the package lacks gets its first font, and an empty package an entry without a
        /// font, so callers can always read .font.
        /// </summary>
        public StyleFont ReturnFont(TextStyle style)
        {
            foreach (StyleFont entry in fonts)
            {
                if (entry.style == style)
                {
                    return entry;
                }
            }
            return fonts.Count > 0 ? fonts[0] : new StyleFont { style = style };
        }
    }
}
