/*
 * Reports an enemy's death, carrying the enemy and the damage source that killed it.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnEnemyDeath : Dorradex.Managers.Event
{
    public EnemyBehaviour Enemy;
    public DamageSource DamageSource;

    public OnEnemyDeath(EnemyBehaviour enemy, DamageSource damageSource)
    {
        Enemy = enemy;
        DamageSource = damageSource;
    }

    /// <summary>
    /// True only for HornedGiant, ToxicTentacles, McQueen and CrystalShell; any other type gives
    /// false.
    /// </summary>
    public bool IsBoss()
    {
        if(Enemy.GetEnemyType() == EnemyType.HornedGiant || Enemy.GetEnemyType() == EnemyType.ToxicTentacles || Enemy.GetEnemyType() == EnemyType.McQueen || Enemy.GetEnemyType() == EnemyType.CrystalShell)
        {
            return true;
        }
        
        return false;
    }
    /// <summary>
    /// True only for Bastion and Macarena, so no type counts as both boss and miniboss.
    /// </summary>
    public bool IsMiniboss()
    {
        if (Enemy.GetEnemyType() == EnemyType.Bastion || Enemy.GetEnemyType() == EnemyType.Macarena)
        {
            return true;
        }
        return false;
    }
}
