/*
 * Gives hits from skill-tagged damage sources a chance to electrify the struck enemy, and the
 * chance grows with the highest close-piece count among the skill's pieces.
 */
using Dorradex.Managers;
using UnityEngine;

public class AlterationSkill01 : Skill
{
    private int initChance;
    private int chanceInc;
    private int currChance;

    private void Start()
    {
        initChance = (int)skillData.variables[0];
        chanceInc = (int)skillData.variables[1];

        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        if (GetMaxSkillCount() > 0 && IsDSFromSkill(eventData.DamageSource) && Random.Range(0, 100) < currChance)
        {
            eventData.Enemy.GetAlteredStates().ApplyElectrify(-1);
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // Example: initChance 10, chanceInc 5 and a max count of 3 give 10 + 2 * 5 = 20.
        // currChance stays 0 until the first piece-placed event runs this.
        currChance = initChance + (GetMaxSkillCount() - 1) * chanceInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
}
