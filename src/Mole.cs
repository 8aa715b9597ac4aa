/*
 * Burrowing enemy that alternates between digging and surfacing on timers drawn from enemyData.
 * Each time it surfaces, it teleports to a random floor point around its target, or around itself
 * when no target is seen, and turns to face the target. The isOutside flag is passed to the
 * animator, whose events toggle the hitbox, play the spawn particles and fire the projectile.
 */
using MoreMountains.Feedbacks;
using UnityEngine;
using Dorradex.Managers;

public class Mole : EnemyBehaviour
{
    private float minTimeOutside;
    private float maxTimeOutside;
    private float minTimeDigging;
    private float maxTimeDigging;
    private float minRadius;
    private float maxRadius;

    private bool isOutside;
    private int moleSpawnId;
    private float timerDigging;
    private float timerOutside;

    [Header("MOLE")]
    [SerializeField] private GameObject moleSpawnPrefab;
    [SerializeField] private ParticleSystem spitPS;

    protected override void Awake()
    {
        base.Awake();
        minTimeOutside = enemyData.variables[0];
        maxTimeOutside = enemyData.variables[1];
        minTimeDigging = enemyData.variables[2];
        maxTimeDigging = enemyData.variables[3];
        minRadius = enemyData.variables[4];
        maxRadius = enemyData.variables[5];
        // The spawn particle effect is registered in the particle manager, and only its id is
        // kept.
        moleSpawnId = RunManager.Instance.GetParticleManager().AddParticleSystem(moleSpawnPrefab, 2,true, entityRoot);
    }
    public override void Init()
    {
        base.Init();
        // The mole starts hidden underground; after one random digging time, InitDelay reactivates
        // it and brings it to the surface.
        gameObject.SetActive(false);
        Invoke("InitDelay", Random.Range(minTimeDigging, maxTimeDigging));
    }
    private void InitDelay()
    {
        gameObject.SetActive(true);
        ChangeOutsideMode();
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventBus.Unsubscribe<OnDamageSourceEnemyCollide>(OnDamageSourceEnemyCollide);
    }
    protected override void UpdateBehaviour()
    {
        CheckState();
        SpotTarget();
        if (isOutside)
        {
            Rotate();
            // ChangeOutsideMode sets attackTimer to 0 and AttackTrigger sets it to 1, so this
            // equality test is what gates a new attack after surfacing.
            if(targetSpotted && attackTimer == 0)
            {
                AttackTrigger();
            }
        }
    }
    protected override void AttackTrigger()
    {
        if (basicStats.canAttack)
        {
            isAttacking = true;
            anim.SetTrigger("isShooting");
            attackTimer = 1;
        }
    }
    public override void Shoot()
    {
        base.Shoot();
        DamageSource ds = poolManager.GetDamageSource(damageSourceId);

        if (ds != null && ds.GetDamageType() == DamageType.Projectile)
        {
            ds.gameObject.SetActive(true);
            Vector3 dir = target - transform.position;
            ((ProjectileBehaviour)ds).Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
        }
        EndAttack();
    }
    public override void EndAttack()
    {
        isAttacking = false;
        anim.ResetTrigger("isHit");
    }

    private void CheckState()
    {
        if(isOutside)
        {
            timerOutside -= Time.deltaTime;
            if (timerOutside <= 0)
            {
                ChangeDigMode();
            }
        }
        else
        {
            timerDigging -= Time.deltaTime;
            if(timerDigging <= 0)
            {
                ChangeOutsideMode();
            }
        }
    }

    public void EnableHitbox(bool enable)
    {
        hitBox.enabled = enable;
        // While outside, both the enable and the disable events play the spawn particles on the
        // ground under the mole.
        if(isOutside)
        {
            PlayMoleSpawnPS();
        }
    }

    private void ChangeDigMode()
    {
        isOutside = false;
        // Dig time is drawn from the same range used for InitDelay's first wait.
        timerDigging = Random.Range(minTimeDigging, maxTimeDigging);
        PlayDiggingSound();
    }
    private void ChangeOutsideMode()
    {
        float radius = Random.Range(minRadius, maxRadius);
        // With a target, the mole resurfaces around the target; for example, minRadius 3 and
        // maxRadius 6 pass a radius between 3 and 6 to GetFloorPoint.
        if (targetSpotted)
        {
            transform.position = WorldManager.Instance.GetFloorPoint(target, radius, true, true);
        }
        else
        {
            transform.position = WorldManager.Instance.GetFloorPoint(transform.position, radius, true, true);
        }

        UpdateTarget();

        // Facing is set at once here rather than through Rotate.
        if (sightStats.canSee)
        {
            Vector3 rotDir = target - transform.position;
            rotationRoot.localRotation = Quaternion.LookRotation(rotDir, rotationRoot.up);
        }
        
        attackTimer = 0;
        isOutside = true;
        timerOutside = Random.Range(minTimeOutside, maxTimeOutside);
        anim.ResetTrigger("isHit");
        PlayDiggingSound();
    }

    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("isOutside", isOutside);
    }

    protected override void PlayWanderingSound()
    {
        
    }
    public void PlayDiggingSound()
    {
        
    }

    private void PlayMoleSpawnPS()
    {

        ParticleSystem ps = RunManager.Instance.GetParticleManager().GetParticleSystem(moleSpawnId);
        if (ps != null)
        {
            // Particles are placed at the mole's x and z, but at a fixed height of 0.5.
            ps.transform.position = new Vector3(transform.position.x, 0.5f, transform.position.z);
            ps.Play();
        } 
    }
}
