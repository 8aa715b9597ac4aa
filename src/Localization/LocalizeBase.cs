/*
 * Shared base for localized labels. The first label to reach Start sets the language once from
 * Locale.PlayerLanguage, and each label then refreshes itself. Changing the language stores its
 * name and value in Locale, then refreshes every Localize and LocalizeTM in the scene. Subclasses
 * supply UpdateLocale.
 */
using UnityEngine;

namespace Localization{
    public abstract class LocalizeBase:MonoBehaviour{
        public string localizationKey;

        [SerializeField] public TextStyle textStyle = TextStyle.Text;

        public abstract void UpdateLocale();

        protected virtual void Start(){
            // The flag is set before the language change, so later labels skip this block and only
            // refresh themselves.
            if (!Locale.currentLanguageHasBeenSet){
                Locale.currentLanguageHasBeenSet = true;
                SetCurrentLanguage(Locale.PlayerLanguage);
            }
            UpdateLocale();
        }

        public static string GetLocalizedString(string key){
            if (Locale.CurrentLanguageStrings.ContainsKey(key)) {
                return Locale.CurrentLanguageStrings[key];
            }
            // An unknown key yields an empty string instead of throwing.
            return string.Empty;
        }
        
        public static void SetCurrentLanguage(SystemLanguage language){
            Locale.CurrentLanguage = language.ToString();
            Locale.PlayerLanguage = language;


            // Inactive labels are found too, so a hidden panel shows the new language when shown.
            Localize[] translations = UnityEngine.Object.FindObjectsOfType<Localize>(true);
            LocalizeTM[] translationsTM = UnityEngine.Object.FindObjectsOfType<LocalizeTM>(true);

            for (int i = 0; i < translations.Length; i++){
                translations[i].UpdateLocale();
            }

            for (int i = 0; i < translationsTM.Length; i++){
                translationsTM[i].UpdateLocale();
            }
        }

        public void SetLocalizationKey(string key){
            // The key is stored first, so this refresh and later language changes both use it.
            localizationKey = key;
            UpdateLocale();
        }
    }
}
