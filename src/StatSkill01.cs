/*
 * On start, adds a deflect-damage increment to the active player: the first variable, truncated to
 * int, plus the unlocked stat-orb bonus for the Deflect family.
 */
using UnityEngine;
using Dorradex.Managers;

public class StatSkill01 : Skill
{
    private int bulletDamageInc = 0;
    void Start()
    {
        bulletDamageInc = (int)skillData.variables[0];

        RunManager.Instance.GetActivePlayer().AddDeflectDamageIncrement(bulletDamageInc +
            AppController.Instance.GetProgressionManager().GetUnlocks().GetStatOrbBonus(MutationFamily.Deflect));
    }

}
