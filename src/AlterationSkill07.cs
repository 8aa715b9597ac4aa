/*
 * Gives hits from skill-tagged damage sources a chance to purify the struck enemy, and the chance
 * rises with the highest close-piece count.
 */
using Dorradex.Managers;
using UnityEngine;

public class AlterationSkill07 : Skill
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
        // Random.Range over ints excludes 100, so a chance of 100 or more always succeeds and a
        // chance of 0 or less never does.
        if (GetMaxSkillCount() > 0 && IsDSFromSkill(eventData.DamageSource) && Random.Range(0, 100) < currChance)
        {
            eventData.Enemy.GetAlteredStates().ApplyPurify(-1);
        }
    }

    protected override void UpdateSkillStackValues()
    {
        currChance = initChance + (GetMaxSkillCount() - 1) * chanceInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
}
