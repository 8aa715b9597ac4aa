/*
 * Gives skill parries a chance to multiply the parried source's damage by a factor read from skill
 * data.
 */
using Dorradex.Managers;
using UnityEngine;

public class AlterationSkill24 : Skill
{
    private float damageMult;
    private int initChance;
    private int chanceInc;
    private int currChance;

    private void Start()
    {
        damageMult = skillData.variables[0];
        initChance = (int)skillData.variables[1];
        chanceInc = (int)skillData.variables[2];

        eventManager.Subscribe<OnSkillParry>(OnSkillParry);
    }

    private void OnSkillParry(OnSkillParry eventData)
    {
        if (GetMaxSkillCount() > 0 && IsDSFromSkill(eventData.DamageSource) && Random.Range(0, 100) < currChance)
        {
            // Scales whatever damage the source carries at this moment. Example: 12 damage with
            // damageMult 1.5 becomes 18, and a factor below 1 weakens the source.
            float damage = eventData.DamageSource.GetDamage() * damageMult;
            eventData.DamageSource.SetDamage(damage);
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
