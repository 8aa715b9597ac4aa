/*
 * On start, adds a damage increment to the active player: the skill's first variable, truncated to
 * int, plus the unlocked stat-orb bonus for the Damage family.
 */
using UnityEngine;
using Dorradex.Managers;

public class StatSkill00 : Skill
{
    private int damageInc = 0;
    void Start()
    {
        damageInc = (int)skillData.variables[0];

        RunManager.Instance.GetActivePlayer().AddDamageIncrement(damageInc +
          AppController.Instance.GetProgressionManager().GetUnlocks().GetStatOrbBonus(MutationFamily.Damage));
    }

}
