/*
 * On start, adds a health increment to the active player: the first variable as a float plus the
 * unlocked stat-orb bonus for the Support family.
 */
using UnityEngine;
using Dorradex.Managers;

public class StatSkill02 : Skill
{
    private float lifeInc = 0;
    void Start()
    {
        lifeInc = skillData.variables[0];

        RunManager.Instance.GetActivePlayer().AddHealthIncrement(lifeInc +
          AppController.Instance.GetProgressionManager().GetUnlocks().GetStatOrbBonus(MutationFamily.Support));
    }

}
