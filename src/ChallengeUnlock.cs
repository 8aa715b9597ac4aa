/*
 * Fills one entry in a challenge list. When the challenge is available, it shows the localized
 * description, the locked or unlocked state, and the reward's type, name, description and image,
 * plus an optional progress bar. Otherwise it shows only a "coming soon" layer.
 * InitializeChallenge is the entry point and must run after Awake, because the progress bar reads
 * the cached progression manager. The id drives the localization keys, the goal value, the unlock
 * state and which progress counter is read.
 */
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChallengeUnlock : MonoBehaviour
{
    private ProgressionManager progression;

    /// <summary>
    /// Challenge id. It builds the description key, looks up the goal value and unlock state, and
    /// selects the progress counter in UpdateChallengeProgressUI.
    /// </summary>
    [SerializeField] private int id;
    [SerializeField] private bool available;

    [SerializeField] private Localization.LocalizeTM name;
    [SerializeField] private Localization.LocalizeTM desc;

    [SerializeField] private CanvasGroup locked;
    [SerializeField] private CanvasGroup unlocked;
    [SerializeField] private CanvasGroup soon;

    [SerializeField] private Localization.LocalizeTM unlockName;
    [SerializeField] private Localization.LocalizeTM unlockDesc;

    [SerializeField] private Image unlockImage;

    [SerializeField] private DnaUnlockType unlockType; 

    [Header("UNLOCK PROGRESS")]
    [SerializeField] private bool hasProgressBar;
    [SerializeField] private Image progressBar;
    [SerializeField] private TextMeshProUGUI progressText;

    [Header("UNLOCK ALTERATION")]
    [SerializeField] private int unlockId;

    [Header("UNLOCK VARIATION")]
    [SerializeField] private CharacterType character;
    [SerializeField] private CharacterVariant variant;
    [SerializeField] private Sprite unlockSprite;

    [SerializeField] private Localization.LocalizeTM unlockTypeText;

    private void Awake()
    {
        // Cached here because UpdateChallengeProgressUI reads this field, so InitializeChallenge
        // must not run before Awake.
        progression = AppController.Instance.GetProgressionManager();
    }

    public void InitializeChallenge()
    {
        if (available)
        {
            soon.alpha = 0;                       

            // For id 12 the key is "charUnlock_12_challenge".
            desc.SetLocalizationKey("charUnlock_" + id.ToString() + "_challenge");

            int value = AppController.Instance.GetProgressionManager().GetUnlocks().GetChallengesValue(id);
            // The goal value fills the "<0>" placeholder. A value of zero or less leaves the
            // placeholder as it is.
            if (value > 0)
            {
                desc.ReplaceText("<0>", value.ToString());
            }

            bool unlockState = AppController.Instance.GetProgressionManager().GetUnlocks().IsChallengeUnlocked(id);

            // The two layers are toggled as opposites through alpha only, so exactly one of them
            // is visible.
            locked.alpha = unlockState ? 0 : 1;
            unlocked.alpha = unlockState ? 1 : 0;

            // The enum name is lowercased, so Alteration yields "dnaProgress_type_alteration".
            unlockTypeText.SetLocalizationKey("dnaProgress_type_" + unlockType.ToString().ToLower());

            // Only Alteration and Variation set the reward texts. Any other type keeps whatever
            // keys the two components already hold.
            switch (unlockType)
            {
                case DnaUnlockType.Alteration:
                    unlockName.SetLocalizationKey("skill_alteration_" + unlockId + "_name");
                    unlockDesc.SetLocalizationKey("skill_alteration_" + unlockId + "_desc");
                    break;
                case DnaUnlockType.Variation:
                    unlockName.SetLocalizationKey("variant_" + variant.ToString().ToLower());
                    // Uses the same "characters_<character>_<variant>" key form as the variant
                    // descriptions on the character selection screen.
                    unlockDesc.SetLocalizationKey("characters_" + character.ToString().ToLower() + "_" + variant.ToString().ToLower());
                    break;
            }

            unlockImage.sprite = unlockSprite;
            UpdateChallengeProgressUI();
        }
        else
        {
            // Only the locked and soon layers change here. The unlocked layer keeps its current
            // alpha.
            locked.alpha = 0;
            soon.alpha = 1;
        }
        
    }
    
    private void UpdateChallengeProgressUI()
    {
        if (hasProgressBar)
        {
            int value = 0;
            // The goal is the same per-challenge value that is shown in the description.
            int goal = progression.GetUnlocks().GetChallengesValue(id);

            // Only these seven ids map to a stored counter. Any other id leaves value at 0, so the
            // text reads "0 / goal" and the bar is empty.
            switch (id)
            {
                case 0:
                    value = progression.GetUnlocks().GetChallengesProgression().livingEntrailsCompleted;
                    break;
                case 1:
                    value = progression.GetUnlocks().GetChallengesProgression().deflectedBoomerangKills;
                    break;
                case 12:
                    value = progression.GetUnlocks().GetChallengesProgression().toxicSeaCompleted;
                    break;
                case 13:
                    value = progression.GetUnlocks().GetChallengesProgression().flyingSwordKills;
                    break;
                case 24:
                    value = progression.GetUnlocks().GetChallengesProgression().magneticFieldsCompleted;
                    break;
                case 25:
                    value = progression.GetUnlocks().GetChallengesProgression().deflectedShotgunKills;
                    break;
                case 37:
                    value = progression.GetUnlocks().GetChallengesProgression().orbitKills;
                    break;
            }

            progressText.text = value.ToString() + " / " + goal.ToString();
            // The fill is the completed fraction. A counter of 3 against a goal of 10 gives 0.3.
            progressBar.fillAmount = (float)value / (float)goal;
        }
        else
        {
            // Without a bar, the text is cleared and the fill reset, so the entry shows no
            // leftover progress.
            progressText.text = "";
            progressBar.fillAmount = 0;
        }
    }
}
