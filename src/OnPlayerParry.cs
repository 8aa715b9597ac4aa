/*
 * Reports a player parry, carrying the damage source that was parried.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnPlayerParry : Dorradex.Managers.Event
{
    public DamageSource DamageSource;

    public OnPlayerParry(DamageSource damageSource)
    {
        DamageSource = damageSource;
    }
}
