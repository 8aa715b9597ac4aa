/*
 * Gives hits from skill-tagged damage sources a chance to stun the struck enemy, and the chance
 * grows as the highest close-piece count rises.
 */
using Dorradex.Managers;
using UnityEngine;

public class AlterationSkill15 : Skill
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
            eventData.Enemy.GetAlteredStates().ApplyStun(-1, false);
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // The first count adds nothing: a max count of 1 leaves currChance at initChance, and each
        // further count adds chanceInc.
        currChance = initChance + (GetMaxSkillCount() - 1) * chanceInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
}
