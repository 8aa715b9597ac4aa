/*
 * Asks for a damage source's effect to be reset, passing the damage source and the related hitbox
 * collider.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnDamageSourceResetEffect : Dorradex.Managers.Event
{
    public DamageSource DamageSource;
    public Collider Hitbox;

    public OnDamageSourceResetEffect(DamageSource damageSource, Collider hitbox)
    {
        DamageSource = damageSource;
        Hitbox = hitbox;
    }
}
