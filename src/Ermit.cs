/*
 * Fires bursts of evenly spread projectile arcs at the target while shelled. For the shoot
 * duration it takes reduced damage and plays the shell effect, and one arc leaves every interval,
 * aimed at the target with a random offset. Shoot, reached through the animation event relay, only
 * starts the burst coroutine, which ends the attack itself.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class Ermit : EnemyBehaviour
{
    [SerializeField]
    private ParticleSystem shellPS;

    private float timeBtwArcs;
    private float shootDuration;
    private float arcNumBullets;
    private float arcAngle;

    protected override void GetStatsDataNormal()
    {
        base.GetStatsDataNormal();

        timeBtwArcs = enemyData.variables[0];
        shootDuration = enemyData.variables[1];
        arcNumBullets = enemyData.variables[2];
        arcAngle = enemyData.variables[3];
    }
    public override void Shoot ()
    {
        StartCoroutine(ShootArcs());
    }
    private IEnumerator ShootArcs()
    {
        // Integer truncation: a duration of 5 with 2 seconds between arcs gives 2 arcs, not 2.5.
        int numArcs = (int) (shootDuration / timeBtwArcs);
        // The reduction of 80 is added here and removed after the loop, so the two calls must stay
        // paired.
        AddReductionDamage(80);
        shellPS.Play();
        audioEntity.Play("shield");
        
        for(int i = 0; i < numArcs; i++)
        {
            bool deflectable = Random.value < 0.5f;
            int randomAngle = Random.Range(-50, 50);
            Vector3 randomDir = Quaternion.AngleAxis(randomAngle, Vector3.up) * (target - transform.position);
            // Bullet j turns by -arcAngle/2 + j*step. With arcAngle 90 and 6 bullets the step is
            // 15, giving -45, -30, -15, 0, 15 and 30 degrees.
            float angle = arcAngle / arcNumBullets;

            audioEntity.Play("shoot");

            for (int j=0; j<arcNumBullets; j++)
            {
                DamageSource ds = poolManager.GetDamageSource(damageSourceId);
                if (ds != null && ds.GetDamageType() == DamageType.Projectile)
                {
                    ds.gameObject.SetActive(true);
                    ProjectileBehaviour proj = (ProjectileBehaviour) ds;
                    Vector3 dir = Quaternion.AngleAxis(arcAngle * -0.5f + angle * j, Vector3.up) * randomDir;
                    proj.Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), false);
                    if(isElite)
                    {
                        proj.ChangeDeflectable(deflectable);
                    }
                }
            }

            yield return new WaitForSeconds(timeBtwArcs);
        }

        AddReductionDamage(-80);
        shellPS.Stop();
        EndAttack();
    }
    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("isAttacking", this.isAttacking);
    }
}
