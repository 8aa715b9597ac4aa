using Dorradex.Managers;
using UnityEngine;


///<summary>
/// Reduces X% the cooldown for regaining a dash charge
///</summary>

public class NeutralSkill58 : Skill
{
    private int reduction = 0;
    private int reductionInc = 0;

    void Start()
    {
       reduction = (int)skillData.variables[0];
       reductionInc = (int)skillData.variables[1];
    }

    protected override void UpdateSkillStackValues()
    {
        // The reduction grows by reductionInc for each stacked piece beyond the first.
        player.SetDashRegenReduction(reduction + (GetPieces().Count - 1) * reductionInc);
    }
}
