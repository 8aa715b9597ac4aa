/*
 * Localizes a TextMeshPro label. On refresh it sets the string for its key, turns dollar markers
 * into color tags using additionalColor, and sets the font from the current font package for its
 * text style. The text component is taken in Awake, so it is ready for the base Start refresh.
 */
using UnityEngine;
using TMPro;

namespace Localization{
    public class LocalizeTM:LocalizeBase{
        public Color additionalColor;

        TMP_Text text;

        public override void UpdateLocale(){
            if(!text){ return; }

            if (!string.IsNullOrEmpty(localizationKey) && Locale.CurrentLanguageStrings.ContainsKey(localizationKey)) {
                text.SetText(Locale.CurrentLanguageStrings[localizationKey].Replace(@"\n", "\n"));
                AddColor();
            }

            // The font is set even when the key is empty or missing.
            text.font = Locale.currentFontPackage.ReturnFont(textStyle).font;
        }

        public void ReplaceText(string oldString, string newString) {
            // Only the displayed text changes, so the next refresh with a valid key restores the
            // key's string.
            text.text = text.text.Replace(oldString, newString);
        }

        public void OverrideText(string newText){
            // The key is dropped, so a later language refresh does not put its string back.
            localizationKey = null;
            text.text = newText;
        }

        public string GetText(){
            return text.text;
        }

        void AddColor(){
            // The closing marker /$ has to be replaced first, or its $ would become an opening
            // tag: "a $b/$" becomes "a <color=#...>b</color>".
            text.text = text.text.Replace("/$", "</color>");
            text.text = text.text.Replace("$", "<color=#" + ColorUtility.ToHtmlStringRGB(additionalColor) + ">");
        }

        void Awake() {
            text = GetComponent<TMP_Text>();
        }

        protected override void Start() {
            base.Start();
        }
    }
}
