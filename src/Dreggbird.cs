/*
 * Fires two timed streams of pooled projectiles from two fire points, turned by opposite angles
 * around the vertical axis. Shoot starts both coroutines and freezes rotation, and each stream
 * restores rotation and ends the attack when it finishes.
 */
using System.Collections;
using UnityEngine;

public class Dreggbird : EnemyBehaviour
{
    [Header("DREGGBIRD")]
    [SerializeField]
    private Transform firePoint2;

    /// <summary>
    /// Read from the enemy data as floats. The loop runs while the index is below this value, so
    /// 3.5 gives four bullets.
    /// </summary>
    private float numBullets;
    private float timeBtwBullets;
    private float angle;

    protected override void GetStatsDataNormal()
    {
        base.GetStatsDataNormal();

        numBullets = enemyData.variables[0];
        timeBtwBullets = enemyData.variables[1];
        angle = enemyData.variables[2];
    }
    public override void Shoot ()
    {
        base.Shoot();
        // One coin flip gives the two streams opposite deflectable flags, which are applied only
        // to elites.
        bool deflectable = Random.value < 0.5f;
        StartCoroutine(ShootBullet(firePoint, -angle, deflectable));
        StartCoroutine(ShootBullet(firePoint2, angle, !deflectable));
        SetCanRotate(false);
    }
    private IEnumerator ShootBullet(Transform firePoint, float angle, bool deflectable)
    {
        for (int i = 0; i < numBullets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            if (ds != null)
            {
                ds.gameObject.SetActive(true);
                ProjectileBehaviour proj = (ProjectileBehaviour) ds;
                Vector3 dir = Quaternion.AngleAxis(angle, Vector3.up) * firePoint.forward;
                proj.Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
                
                if(isElite)
                {
                    proj.ChangeDeflectable(deflectable);
                }
            }
            yield return new WaitForSeconds(timeBtwBullets);
        }
        SetCanRotate(true);
        EndAttack();
    }
}
