/*
 * Enemy that walks toward its target, then stands still and charges for secondsCharging before its
 * animation fires a ring of projectiles. Shoot splits 360 degrees into numSpikes equal sectors and
 * sends one spike in a random direction within each. It then stuns itself for secondsStunned. The
 * charging flag feeds the animator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Spiky : EnemyBehaviour
{
    private bool isCharging;
    private float secondsCharging;
    private float secondsStunned;
    private float numSpikes;

    [Header("SPIKY")]
    [SerializeField] private ParticleSystem explosionPS;
    [SerializeField] private ParticleSystem chargePS;

    protected override void Awake()
    {
        base.Awake();
        numSpikes = enemyData.variables[0];
        secondsCharging = enemyData.variables[1];
        secondsStunned = enemyData.variables[2];
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        // Coroutines started on this object stop when it is disabled, so the charging flag is
        // cleared here rather than by ShootWithCharge.
        isCharging = false;
    }

    protected override void UpdateBehaviour()
    {
        if(!isAttacking)
        {
            SpotTarget();

            if (IsPathCompleted())
            {
                Move();
            }
            if ((target - transform.position).magnitude <= stopDistance)
            {
                AttackTrigger();
            }
            Rotate();
        }
    }
    protected override void Move()
    {
        if (basicStats.canMove)
        {
            if (targetSpotted || followingTarget)
            {
                UpdatePath(true);
            }
            else if ((idleTimer -= Time.deltaTime) <= 0)
            {
                UpdatePath();
                idleTimer = Random.Range(minIdleTime, maxIdleTime);
            }
        }
    }
    protected override void AttackTrigger()
    {
        if (basicStats.canAttack)
        {
            ResetPath();
            isAttacking = true;
            StartCoroutine(ShootWithCharge());
        }      
    }
    /// <summary>
    /// After the wait, only the animator trigger is set; the actual volley comes later from the
    /// animation's shoot event.
    /// </summary>
    IEnumerator ShootWithCharge()
    {
        isCharging = true;
        chargePS.Play();
        yield return new WaitForSeconds(secondsCharging);
        isCharging = false;
        chargePS.Stop();
        anim.SetTrigger("isShooting");
    }
    public override void Shoot()
    {
        base.Shoot();
        // For example, numSpikes 4 gives 90, so spike 1 is turned between 90 and 180 degrees
        // around the up axis from the direction to the target.
        float toSum = 360 / numSpikes;

        for (int i = 0; i < numSpikes; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);

            if (ds != null && ds.GetDamageType() == DamageType.Projectile)
            {
                ds.gameObject.SetActive(true);
                Vector3 dir = target - transform.position;
                dir = Quaternion.AngleAxis(Random.Range(toSum * i, toSum * (i + 1)), Vector3.up) * dir;
                ((ProjectileBehaviour)ds).Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), false);
            }
        }

        // After each volley, the Spiky stuns itself for secondsStunned.
        alteredStates.ApplyStun(secondsStunned, false);
        EndAttack();
    }

    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("isCharging", isCharging);
    }

    protected override void PlayShootParticles()
    {
        explosionPS.Play();
    }
}
