/*
 * An editor-created asset describing one skill: its id, prefab, icon, skill type and mutation and
 * alteration families, each family defaulting to None.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewSkill", menuName = "Deflector/Skill", order = 2)]
public class SkillSO : ScriptableObject
{
    public int id;
    public GameObject prefab;
    public Sprite icon;

    public SkillType type = SkillType.None;
    public MutationFamily mutationFamily = MutationFamily.None;
    public AlterationFamily alterationFamily = AlterationFamily.None;
}
