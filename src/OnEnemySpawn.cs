/*
 * Signals that an enemy spawned, carrying its EnemyBehaviour.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnEnemySpawn : Dorradex.Managers.Event
{
    public EnemyBehaviour Enemy;

    public OnEnemySpawn(EnemyBehaviour enemy)
    {
        Enemy = enemy;
    }
}
