/*
 * Reports a damage source meeting a deflector, carrying both the damage source and the deflector
 * collider it touched, for handlers that react to that contact.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnDamageSourceDeflectorCollide : Dorradex.Managers.Event
{
    public DamageSource DamageSource;
    public Collider DeflectorCollider;

    public OnDamageSourceDeflectorCollide(DamageSource damageSource, Collider deflectorCollider)
    {
        DamageSource = damageSource;
        DeflectorCollider = deflectorCollider;
    }
}
