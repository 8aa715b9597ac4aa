/*
 * An editor-created asset holding one character's presentation data: type, colour, skins, name,
 * description key, icon and per-variant icons. For each of main attack, secondary attack, active
 * skill and secondary skill it also holds a title key, a description key and an icon.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "CharacterData", menuName = "Deflector/CharacterData", order = 3)]
public class CharacterData : ScriptableObject
{
    /// <summary>
    /// The spelling charcaterType is part of the serialized field name; renaming it drops values
    /// already saved in assets.
    /// </summary>
    public CharacterType charcaterType;
    public Color characterColor;
    public List<GameObject> characterSkins;
    public string characterName;
    public string descriptionKey;

    public Sprite characterIcon;
    public List<Sprite> characterVariantIcon;

    public string mainAttackTitleKey;
    public string mainAttackDescriptionKey;
    public Sprite mainAttackIcon;

    public string secondaryAttackTitleKey;
    public string secondaryAttackDescriptionKey;
    public Sprite secondaryAttackIcon;

    public string activeSkillTitleKey;
    public string activeSkillDescriptionKey;
    public Sprite activeSkillIcon;

    public string secondarySkillTitleKey;
    public string secondarySkillDescriptionKey;
    public Sprite secondarySkillIcon;
}
