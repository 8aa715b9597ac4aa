/*
 * Drives a turret enemy with two attack modes, chosen by whether it is standing in an on-stay
 * poison effect. Event-bus handlers set a touchingPoison flag on contact and clear it two seconds
 * after the contact resets. AttackTrigger reads that flag and either plays the shooting animation,
 * whose event fires one aimed bullet, or runs a gatling coroutine that fires from two fire points
 * at once. Rotation and pathing stop while an attack runs.
 */
using System.Collections;
using UnityEngine;
using Dorradex.Managers;

public class Grage : EnemyBehaviour
{
    [Header("GRAGE")]
    [SerializeField]
    private Transform firePoint2;
    [SerializeField]
    private ParticleSystem poisonedPS;

    private float gatlingRate;
    private float gatlingDuration;
    private float gatlingSpeed;
    /// <summary>
    /// Set by OnDamageSourceApplyEffect and cleared only by the delayed ResetPoison. It is read
    /// when an attack starts and sent to the animator every update.
    /// </summary>
    private bool touchingPoison;

    protected override void Awake()
    {
        base.Awake();

        // These subscriptions are released in OnDestroy. Both handlers ignore events for any
        // hitbox but this enemy's own.
        eventBus.Subscribe<OnDamageSourceApplyEffect>(OnDamageSourceApplyEffect);
        eventBus.Subscribe<OnDamageSourceResetEffect>(OnDamageSourceResetEffect);
    }
    protected override void GetStatsDataNormal()
    {
        base.GetStatsDataNormal();

        gatlingRate = enemyData.variables[0];
        gatlingDuration = enemyData.variables[1];
        gatlingSpeed = enemyData.variables[2];

        // The two fire points get the gatling speed with opposite signs.
        CurveRotation rot = firePoint.gameObject.GetComponent<CurveRotation>();
        rot.SetSpeed(-gatlingSpeed);

        CurveRotation rot2 = firePoint2.gameObject.GetComponent<CurveRotation>();
        rot2.SetSpeed(gatlingSpeed);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventBus.Unsubscribe<OnDamageSourceApplyEffect>(OnDamageSourceApplyEffect);
        eventBus.Unsubscribe<OnDamageSourceResetEffect>(OnDamageSourceResetEffect);
    }

    protected override void UpdateBehaviour()
    {
        SpotTarget();
        if(!isAttacking)
        {
            // Because of short-circuit evaluation, the attack timer counts down only while the
            // target is spotted.
            if (targetSpotted && (attackTimer -= Time.deltaTime) < 0)
            {
                AttackTrigger();
            }
            else if(IsPathCompleted())
            {
                Move();
            }
        }

        if(!isAttacking)
        {
            Rotate();
        }
    }
    protected override void AttackTrigger()
    {
        if(basicStats.canAttack)
        {
            ResetPath();
            isAttacking = true;
            
            // Resets both fire points to their rest orientation before each attack, so a burst
            // never starts from a leftover rotation.
            firePoint.localRotation = Quaternion.identity;
            firePoint2.localRotation = Quaternion.identity;
            if(!touchingPoison)
            {
                anim.SetTrigger("isShooting");
            }
            else if(touchingPoison)
            {
                StartCoroutine(ShootGatling());
            }
        }
    }
    public IEnumerator ShootGatling ()
    {
        float timer = gatlingDuration;
        // One flip per burst. The two streams carry opposite deflectable flags, which are applied
        // only to elites.
        bool deflectable = UnityEngine.Random.value < 0.5f;

        // Waits first, then fires. A duration of 2 with a rate of 0.5 gives four paired shots.
        while(timer > 0f)
        {
            yield return new WaitForSeconds(gatlingRate);
            timer -= gatlingRate;
            ShootBullet(firePoint.position, firePoint.forward, deflectable);
            ShootBullet(firePoint2.position, firePoint2.forward, !deflectable);
        }

        EndAttack();
    }
    public override void Shoot ()
    {
        ShootBullet(firePoint.position, target - transform.position, false);
        EndAttack();
    }
    private void ShootBullet(Vector3 position, Vector3 direction, bool deflectable)
    {
        base.Shoot();
        DamageSource ds = poolManager.GetDamageSource(damageSourceId);
        if (ds != null)
        {
            ds.gameObject.SetActive(true);
            ProjectileBehaviour proj = (ProjectileBehaviour)ds;
            proj.Shoot(position, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
            
            if(isElite)
            {
                proj.ChangeDeflectable(deflectable);
            }
        }
    }
    private void OnDamageSourceApplyEffect(OnDamageSourceApplyEffect eventData)
    {
        if(eventData.Hitbox == hitBox && eventData.DamageSource.GetEffect() == Effect.Poison && eventData.DamageSource.GetEffectType() == EffectType.OnStay)
        {
            // Cancels a pending ResetPoison, so continued contact keeps the flag set.
            CancelInvoke();
            touchingPoison = true;
            
            if (!poisonedPS.isPlaying)
            {
                audioEntity.Play("charge");
                poisonedPS.Play();
            }
        }
    }
    private void OnDamageSourceResetEffect(OnDamageSourceResetEffect eventData)
    {
        if(eventData.Hitbox == hitBox && eventData.DamageSource.GetEffect() == Effect.Poison && eventData.DamageSource.GetEffectType() == EffectType.OnStay)
        {
            // Clears the poison state after a two-second grace period; a new contact before then
            // cancels it.
            Invoke(nameof(ResetPoison), 2f);
        }
    }

    private void ResetPoison()
    {
        touchingPoison = false;
        audioEntity.Stop("charge");
        poisonedPS.Stop();
    }
    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("touchingPoison", touchingPoison);
        anim.SetBool("isAttacking", isAttacking);
    }
}
