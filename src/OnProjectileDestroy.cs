/*
 * Reports that a projectile is being destroyed, carrying that projectile's behaviour.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnProjectileDestroy : Dorradex.Managers.Event
{
    public ProjectileBehaviour Projectile;

    public OnProjectileDestroy(ProjectileBehaviour projectile)
    {
        Projectile = projectile;
    }
}
