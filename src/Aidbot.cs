/*
 * Fires a pooled projectile from firePoint along its forward axis, has it follow the active
 * player, makes it non-deflectable when elite, then ends the attack.
 */
using UnityEngine;

public class Aidbot : EnemyBehaviour
{
    public override void Shoot()
    {
        base.Shoot();

        // Get pointing direction
        Vector3 dir = firePoint.forward;

        // Get the projectile
        DamageSource ds = poolManager.GetDamageSource(damageSourceId);
        // An empty pool means no shot this time, but EndAttack below still runs so the attack
        // always finishes.
        if(ds != null)
        {
            ds.gameObject.SetActive(true);

            // Set the projectile data
            ProjectileBehaviour projectile = (ProjectileBehaviour)ds;
            projectile.Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), false);

            projectile.Follow(Dorradex.Managers.RunManager.Instance.GetActivePlayer().transform);

            // Check if is elite
            if(isElite)
            {
                projectile.ChangeDeflectable(false);
            }
        }

        EndAttack();
    }
}
