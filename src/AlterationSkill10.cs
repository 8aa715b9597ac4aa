/*
 * On a skill parry, rolls the stacked chance and on success consumes the parried source and heals
 * the player by a fixed amount from skill data.
 */
using Dorradex.Managers;
using UnityEngine;

public class AlterationSkill10 : Skill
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

        eventManager.Subscribe<OnSkillParry>(OnSkillParry);
    }

    private void OnSkillParry(OnSkillParry eventData)
    {
        // With GetMaxSkillCount at 0 the roll is skipped, so no heal happens until one of the
        // skill's pieces reports a close-piece count.
        if(GetMaxSkillCount() > 0 && IsDSFromSkill(eventData.DamageSource) && Random.Range(0, 100) < currChance)
        {
            eventData.DamageSource.Disable();
            player.Heal(heal, false);
        }
    }

    protected override void UpdateSkillStackValues()
    {
        currChance = initChance + (GetMaxSkillCount() - 1) * chanceInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnSkillParry>(OnSkillParry);
    }
}
