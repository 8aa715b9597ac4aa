/*
 * Reports a player attack, carrying the damage source it produced.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnPlayerAttack : Dorradex.Managers.Event
{
    public DamageSource DamageSource;

    public OnPlayerAttack(DamageSource damageSource)
    {
        DamageSource = damageSource;
    }
}
