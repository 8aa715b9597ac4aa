/*
 * Fires a single pooled projectile at the target, then ends the attack even when the pool had no
 * projectile available.
 */
using UnityEngine;
using Dorradex.Managers;

public class DummyBot : EnemyBehaviour
{
    public override void Shoot()
    {
        base.Shoot();
        DamageSource ds = poolManager.GetDamageSource(damageSourceId);

        // The damage-type check guards the cast to ProjectileBehaviour below.
        if (ds != null && ds.GetDamageType() == DamageType.Projectile)
        {
            ds.gameObject.SetActive(true);
            Vector3 dir = target - transform.position;
            ((ProjectileBehaviour)ds).Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
        }
        EndAttack();
    }
}
