/*
 * Reports a damage source hitting the player, carrying the damage source and the player hitbox
 * collider that was hit.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnDamageSourcePlayerCollide : Dorradex.Managers.Event
{
    public DamageSource DamageSource;
    public Collider PlayerHitbox;

    public OnDamageSourcePlayerCollide(DamageSource damageSource, Collider playerHitbox)
    {
        DamageSource = damageSource;
        PlayerHitbox = playerHitbox;
    }
}
