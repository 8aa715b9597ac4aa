/*
 * Gives enemy deaths caused by skill-tagged damage sources a chance to heal the player by a fixed
 * amount read from skill data.
 */
using Dorradex.Managers;
using UnityEngine;

public class AlterationSkill11 : Skill
{
    private float heal;
    private int initChance;
    private int chanceInc;
    private int currChance;

    private void Start()
    {
        heal = skillData.variables[0];
        initChance = (int)skillData.variables[1];
        chanceInc = (int)skillData.variables[2];

        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (GetMaxSkillCount() > 0 && IsDSFromSkill(eventData.DamageSource) && Random.Range(0, 100) < currChance)
        {
            player.Heal(heal, false);
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // Example: initChance 15 and chanceInc 5 give 15 at a max count of 1 and 30 at a max count
        // of 4.
        currChance = initChance + (GetMaxSkillCount() - 1) * chanceInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }
}
