/*
 * Reports an enemy being hit, carrying the enemy and the damage source that hit it.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnEnemyHit : Dorradex.Managers.Event
{
    public EnemyBehaviour Enemy;
    public DamageSource DamageSource;

    public OnEnemyHit(EnemyBehaviour enemy, DamageSource damageSource)
    {
        Enemy = enemy;
        DamageSource = damageSource;
    }
}
