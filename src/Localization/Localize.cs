/*
 * Fills a UI Text with the current language's string for its key and turns literal \n sequences
 * into line breaks. The Text is fetched before base Start runs the first refresh.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Localization{
    [RequireComponent(typeof(Text))]
    public class Localize:LocalizeBase{
        Text text;

        public override void UpdateLocale(){
            if(!text){ return; }

            if (!string.IsNullOrEmpty(localizationKey) && Locale.CurrentLanguageStrings.ContainsKey(localizationKey)){
                text.text = Locale.CurrentLanguageStrings[localizationKey].Replace(@"\n", "\n");
            }
        }

        protected override void Start(){
            text = GetComponent<Text>();
            base.Start();
        }
    }
}
