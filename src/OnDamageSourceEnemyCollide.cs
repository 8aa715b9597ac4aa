/*
 * Reports a damage source hitting an enemy, carrying the damage source and the enemy hitbox
 * collider that was hit.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnDamageSourceEnemyCollide : Dorradex.Managers.Event
{
    public DamageSource DamageSource;
    public Collider EnemyHitbox;

    public OnDamageSourceEnemyCollide(DamageSource damageSource, Collider enemyHitbox)
    {
        DamageSource = damageSource;
        EnemyHitbox = enemyHitbox;
    }
}
