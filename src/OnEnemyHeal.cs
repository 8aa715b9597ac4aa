/*
 * Signals that an enemy healed, carrying that enemy's behaviour.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnEnemyHeal : Dorradex.Managers.Event
{
    public EnemyBehaviour Enemy;

    public OnEnemyHeal(EnemyBehaviour enemy)
    {
        Enemy = enemy;
    }
}
