/*
 * Reports a parry made by a skill, carrying the parried damage source.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnSkillParry : Dorradex.Managers.Event
{
    public DamageSource DamageSource;

    public OnSkillParry(DamageSource damageSource)
    {
        DamageSource = damageSource;
    }
}
