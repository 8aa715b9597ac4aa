/*
 * When the player parries a projectile, this skill calls ChangePierce(true, false) on it. The
 * parry subscription is made in Start and is removed in OnDestroy, after the base cleanup runs.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill01 : Skill
{
    private void Start()
    {
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            ((ProjectileBehaviour)eventData.DamageSource).ChangePierce(true, false);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
