/*
 * Enemy that fires one pooled projectile from firePoint toward its target whenever its attack
 * animation's shoot event calls Shoot.
 */
using UnityEngine;

public class Cell : EnemyBehaviour
{
    public override void Shoot()
    {
        base.Shoot();
        DamageSource ds = poolManager.GetDamageSource(damageSourceId);

        if (ds != null && ds.GetDamageType() == DamageType.Projectile)
        {
            ds.gameObject.SetActive(true);
            // The direction is measured from the body's position, not from firePoint.
            Vector3 dir = target - transform.position;
            ((ProjectileBehaviour)ds).Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
        }
        EndAttack();
    }
}
