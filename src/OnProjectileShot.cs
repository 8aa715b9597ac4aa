/*
 * Reports a shot projectile, with helpers that test who fired it.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnProjectileShot : Dorradex.Managers.Event
{
    public ProjectileBehaviour Projectile;

    public OnProjectileShot(ProjectileBehaviour projectile)
    {
        Projectile = projectile;
    }

    /// <summary>
    /// True only when the projectile's source is Source.Enemy.
    /// </summary>
    public bool IsEnemy()
    {
        if (Projectile.GetSource() != Source.Enemy)
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// True only for Source.Player; a projectile from any other source gives false for both
    /// helpers.
    /// </summary>
    public bool IsPlayer()
    {
        if (Projectile.GetSource() != Source.Player)
        {
            return false;
        }

        return true;
    }
}
