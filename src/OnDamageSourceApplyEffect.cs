/*
 * Asks for a damage source's effect to be applied, passing the damage source and the hitbox it
 * concerns.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnDamageSourceApplyEffect : Dorradex.Managers.Event
{
    public DamageSource DamageSource;
    public Collider Hitbox;

    public OnDamageSourceApplyEffect(DamageSource damageSource, Collider hitbox)
    {
        DamageSource = damageSource;
        Hitbox = hitbox;
    }
}
