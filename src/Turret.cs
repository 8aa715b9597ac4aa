/*
 * Enemy that switches between a mobile mode and a stationary turret mode on random timers. In
 * mobile mode it paths around and fires aimed shots straight from AttackTrigger, with no
 * animation. In turret mode the animator's shoot event starts ShootTurret, which fires along
 * firePoint's forward while Rotate spins firePoint. Knockback is disabled while turret mode lasts.
 */
using System.Collections;
using UnityEngine;

public class Turret : EnemyBehaviour
{
    protected bool isTurretMode;
    private float timerTurret;
    private float timerMoving;
    private float rateIncrease;
    private float timeMovingMin;
    private float timeMovingMax;
    private float timeTurretMin;
    private float timeTurretMax;
    private float rotationSecond;

    protected override void Awake()
    {
        base.Awake();
        rateIncrease = enemyData.variables[0];
        timeMovingMin = enemyData.variables[1];
        timeMovingMax = enemyData.variables[2];
        timeTurretMin = enemyData.variables[3];
        timeTurretMax = enemyData.variables[4];
        rotationSecond = enemyData.variables[5];
    }
    public override void Init()
    {
        base.Init();
        ChangeToNormalMode();
    }
    protected override void UpdateBehaviour()
    {
        SpotTarget();
        // The mode timers only run in turret mode or while a target is spotted, so a turret that
        // never spots a target never enters turret mode.
        if (isTurretMode || targetSpotted)
        {
            CheckState();
        }
        if (!isTurretMode)
        {
            // Because of the &&, attackTimer only counts down while a target is spotted.
            if (targetSpotted && ((attackTimer -= Time.deltaTime) < 0f))
            {
                AttackTrigger();
            }
            else if (IsPathCompleted())
            {
                Move();
            }
        }
        Rotate();
    }
    protected override void Rotate()
    {
        if (isTurretMode)
        {
            // rotationSecond is in degrees per second; a value of 90 turns firePoint a quarter
            // circle each second.
            firePoint.Rotate(0, rotationSecond * Time.deltaTime, 0);
        }
        else
        {
            base.Rotate();
        }
    }
    protected override void AttackTrigger()
    {
        if (basicStats.canAttack)
        {
            ResetPath();
            isAttacking = true;
            Shoot();
        }
    }
    /// <summary>
    /// This coroutine runs on the animation-events component, and the wait comes before each shot.
    /// With an attack rate of 2 and rateIncrease 4, it fires every 0.5 s. One more shot can follow
    /// after turret mode has ended, and that shot is aimed at the target.
    /// </summary>
    public IEnumerator ShootTurret()
    {
        while (isTurretMode)
        {
            yield return new WaitForSeconds(GetCurrentAttackRate() / rateIncrease);
            Shoot();
        }
        EndAttack();
    }
    public override void Shoot()
    {
        base.Shoot();
        DamageSource ds = poolManager.GetDamageSource(damageSourceId);

        if (ds != null && ds.GetDamageType() == DamageType.Projectile)
        {
            ds.gameObject.SetActive(true);
            Vector3 dir;
            if (isTurretMode)
            {
                dir = firePoint.forward;
            }
            else
            {
                dir = target - transform.position;
            }
            ((ProjectileBehaviour)ds).Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
        }

        if (!isTurretMode)
        {
            EndAttack();
        }
    }

    public void CheckState()
    {
        if (isTurretMode)
        {
            timerTurret -= Time.deltaTime;
            if (timerTurret <= 0)
            {
                ChangeToNormalMode();
            }
        }
        else
        {
            timerMoving -= Time.deltaTime;
            if (timerMoving <= 0)
            {
                ChangeToTurretMode();
            }
        }
    }
    protected virtual void ChangeToTurretMode()
    {
        ResetPath();
        isTurretMode = true;
        alteredStates.CanBeKnocked(false);
        timerTurret = Random.Range(timeTurretMin, timeTurretMax);
    }
    private void ChangeToNormalMode()
    {
        isTurretMode = false;
        alteredStates.CanBeKnocked(true);
        // Returning to mobile mode delays the next aimed shot by a full attack rate.
        attackTimer = GetCurrentAttackRate();
        timerMoving = Random.Range(timeMovingMin, timeMovingMax);
    }
    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("turretMode", isTurretMode);
    }
}
