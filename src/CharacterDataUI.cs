/*
 * Fills a character info panel from CharacterData entries assigned in the inspector.
 * SetDataBasedOnCharacter looks up the entry for a character type and pushes its localization keys
 * into the description label and into the title and description labels of four abilities. It also
 * sets the four ability icons and tints the four ability titles with the character's color.
 */
using Localization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterDataUI : MonoBehaviour
{
    [SerializeField] private List<CharacterData> charactersData;
    [SerializeField] private LocalizeTM descriptionText;

    [SerializeField] private LocalizeTM mainAttackTitleText;
    [SerializeField] private LocalizeTM mainAttackDescriptionText;
    [SerializeField] private Image mainAttackIconImage;

    [SerializeField] private LocalizeTM secondaryAttackTitleText;
    [SerializeField] private LocalizeTM secondaryAttackDescriptionText;
    [SerializeField] private Image secondaryAttackIconImage;

    [SerializeField] private LocalizeTM activeSkillTitleText;
    [SerializeField] private LocalizeTM activeSkillDescriptionText;
    [SerializeField] private Image activeSkillIconImage;

    [SerializeField] private LocalizeTM secondarySkillTitleText;
    [SerializeField] private LocalizeTM secondarySkillDescriptionText;
    [SerializeField] private Image secondarySkillIconImage;

    /// <summary>
    /// Can be called with any CharacterType: an unmatched type still fills the panel, using the
    /// values of the freshly constructed CharacterData that the lookup returns.
    /// </summary>
    public void SetDataBasedOnCharacter(CharacterType type)
    {
        CharacterData characterData = GetDataBasedOnCharacterType(type);
        descriptionText.SetLocalizationKey(characterData.descriptionKey);

        mainAttackTitleText.SetLocalizationKey(characterData.mainAttackTitleKey);
        mainAttackDescriptionText.SetLocalizationKey(characterData.mainAttackDescriptionKey);
        mainAttackIconImage.sprite = characterData.mainAttackIcon;

        secondaryAttackTitleText.SetLocalizationKey(characterData.secondaryAttackTitleKey);
        secondaryAttackDescriptionText.SetLocalizationKey(characterData.secondaryAttackDescriptionKey);
        secondaryAttackIconImage.sprite = characterData.secondaryAttackIcon;

        activeSkillTitleText.SetLocalizationKey(characterData.activeSkillTitleKey);
        activeSkillDescriptionText.SetLocalizationKey(characterData.activeSkillDescriptionKey);
        activeSkillIconImage.sprite = characterData.activeSkillIcon;

        secondarySkillTitleText.SetLocalizationKey(characterData.secondarySkillTitleKey);
        secondarySkillDescriptionText.SetLocalizationKey(characterData.secondarySkillDescriptionKey);
        secondarySkillIconImage.sprite = characterData.secondarySkillIcon;

        // Only the title labels get the character color, and the descriptions keep their own. Each
        // title object must also hold a TextMeshProUGUI, which is looked up again on every call.
        mainAttackTitleText.gameObject.GetComponent<TMPro.TextMeshProUGUI>().color = characterData.characterColor;
        secondaryAttackTitleText.gameObject.GetComponent<TMPro.TextMeshProUGUI>().color = characterData.characterColor;
        activeSkillTitleText.gameObject.GetComponent<TMPro.TextMeshProUGUI>().color = characterData.characterColor;
        secondarySkillTitleText.gameObject.GetComponent<TMPro.TextMeshProUGUI>().color = characterData.characterColor;
    }

    public CharacterData GetDataBasedOnCharacterType(CharacterType type)
    {
        // Linear scan in list order, so if two entries share a charcaterType, the first one wins.
        foreach (CharacterData characterData in charactersData)
        {
            if (characterData.charcaterType == type)
            {
                return characterData;
            }
        }
        // Returning a new CharacterData rather than null keeps SetDataBasedOnCharacter from
        // dereferencing null on a miss, but the caller cannot tell a miss from a real entry.
        return new CharacterData();
    }
}
