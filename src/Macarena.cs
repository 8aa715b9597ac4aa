/*
 * A stationary boss placed at distance radius along its forward axis, facing the tangent of the
 * circle around centerRadius. Once spawned it keeps firing inward maintenance shots whenever no
 * attack runs. When the attack timer expires it runs one of three coroutine attacks: a closing
 * ring of bullets, random jumps, or large orbit bullets. Each attack sets centerRadius speed to
 * zero and restores it before EndAttack re-faces the tangent. JumpShoot and BigBulletShoot are
 * called from MacarenaAnimationEvents, and its own orbit bullets hurt it for bigBulletDamage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class Macarena : Boss
{
    [Header("MACARENA")]
    [SerializeField] private GameObject bulletBigOrbitDS;
    /// <summary>
    /// Aim reference: most shots point at its position, and its speed is zeroed during attacks and
    /// restored afterwards.
    /// </summary>
    [SerializeField] private CurveRotation centerRadius;
    /// <summary>
    /// Distance used for the start position, the spin ring and the jump positions.
    /// </summary>
    [SerializeField] private float radius;
    [SerializeField] private ParticleSystem splash;

    // Spin attack
    private int spinNumBullets;
    /// <summary>
    /// Each of the two gaps in a spin ring skips spinNumDoor + 1 indices, because both bounds of
    /// the index check are inclusive.
    /// </summary>
    private int spinNumDoor;
    private int numSpins;
    private float timeBtwSpins;

    // Jump attack
    private int numJumps;
    private int jumpNumBullets;
    /// <summary>
    /// Total fan width in degrees, centred on the inward direction.
    /// </summary>
    private float jumpAngle;
    private float timeBtwJumps;

    // Big bullet attack
    private int numBigBullets;
    /// <summary>
    /// Full width of the random sideways offset; each big bullet shifts by up to half of it either
    /// way.
    /// </summary>
    private float distanceOffset;
    private float timeBtwBigBullets;
    private float timeExposed;
    /// <summary>
    /// Damage this boss takes when one of its own orbit bullets reaches its hitbox, instead of the
    /// bullet's own damage.
    /// </summary>
    private float bigBulletDamage;
    /// <summary>
    /// Pool id of the orbit damage source built in Start; used both to spawn it and to recognise it
    /// on collision.
    /// </summary>
    private int bulletBigOrbitId;

    protected override void Awake()
    {
        base.Awake();

        // This enemy cannot move by itself
        basicStats.canMove = false;
    }

    protected override void GetStatsDataNormal()
    {
        base.GetStatsDataNormal();

        // The variables array order is fixed: 0-3 spin, 4-7 jumps, 8-12 big bullets. Integer casts
        // truncate, so 7.9 becomes 7.
        spinNumBullets = (int)enemyData.variables[0];
        spinNumDoor = (int)enemyData.variables[1];
        numSpins = (int)enemyData.variables[2];
        timeBtwSpins = enemyData.variables[3];

        numJumps = (int)enemyData.variables[4];
        jumpNumBullets = (int)enemyData.variables[5];
        jumpAngle = enemyData.variables[6];
        timeBtwJumps = enemyData.variables[7];

        numBigBullets = (int)enemyData.variables[8];
        distanceOffset = enemyData.variables[9];
        timeBtwBigBullets = enemyData.variables[10];
        timeExposed = enemyData.variables[11];
        bigBulletDamage = enemyData.variables[12];

        centerRadius.SetSpeed(GetCurrentSpeed());
    }

    protected override void Start()
    {
        base.Start();

        // Initialize orbit damage source
        DamageSource bulletOrbitDs = Instantiate(bulletBigOrbitDS, entityRoot).GetComponent<DamageSource>();
        foreach(ProjectileBehaviour projectile in bulletOrbitDs.GetComponentsInChildren<ProjectileBehaviour>())
        {
            projectile.SetDamage(GetCurrentDamage());
        }
        poolManager.AddDamageSource(bulletOrbitDs.gameObject, 3, true);

        bulletBigOrbitId = bulletOrbitDs.GetId();
    }

    public override void Init()
    {
        base.Init();
        // Places the boss radius units along its own forward axis in local space, then faces the
        // tangent.
        transform.localPosition = transform.forward * radius;

        LookAtMovingDirection();
    }

    public override void EndSpawn()
    {
        base.EndSpawn();

        // The maintenance loop runs for the rest of the boss's life; it only pauses firing while
        // isAttacking is set.
        StartCoroutine(MaintenanceAttack());
    }

    protected override void UpdateBehaviour()
    {
        // Check if the attack timer is done to do a random attack 
        if(!isAttacking)
        {
            // Check second phase
            float secondPhaseHealth = basicStats.maxHealth * (secondPhasePercentage / 100f);
            // For example, maxHealth 1000 and secondPhasePercentage 50 give a threshold of 500.
            // Returning skips the attack timer for that frame.
            if(!secondPhase && basicStats.currentHealth <= secondPhaseHealth)
            {
                StartSecondPhase();
                return;
            }

            // Check attack timer
            if((attackTimer -= Time.deltaTime) <= 0)
            {
                DoRandomAttack();
            }
        }
    }

    protected override void DoRandomAttack()
    {
        base.DoRandomAttack();

        // The base call can leave no available attack, and then nothing starts.
        if(availableAttacks.Count <= 0)
        {
            return;
        }

        // Only these three attack values start a coroutine; any other value does nothing here.
        switch(availableAttacks[currAttack].attack)
        {
            case BossAttacks.mQuickSpin:
                StartCoroutine(QuickSpin());
                break;

            case BossAttacks.mBigBullet:
                StartCoroutine(BigBullet());
                break;

            case BossAttacks.mDolphinJumps:
                StartCoroutine(DolphinJumps());
                break;
        }
    }

    public override void KillEnemy(DamageSource ds)
    {
        // Dissolve and the Hide animation start before the base kill logic runs.
        visualEffects.Dissolve(true, 4f);
        anim.Play("Hide", -1, 0f);

        base.KillEnemy(ds);
    }

    public override void EndAttack()
    {
        base.EndAttack();

        // Attacks move or turn the boss, so it is re-aimed along the tangent before StartMove
        // plays.
        LookAtMovingDirection();

        anim.Play("StartMove", -1, 0f);

        audioEntity.Play("appear");
    }

    private void LookAtMovingDirection()
    {
        // Flattened vector from the boss towards the centre. Crossing it with up gives the
        // horizontal tangent; for example, dir (0,0,1) gives (-1,0,0). The boss then looks 5 units
        // along that tangent.
        Vector3 dir = centerRadius.transform.localPosition - transform.localPosition;
        dir.y = 0;

        // Get the offset axis
        Vector3 offsetAxis = Vector3.Cross(dir, Vector3.up).normalized;

        LookAtPosition(transform.position + (offsetAxis * 5f));
    }

    #region Maintenance
    private IEnumerator MaintenanceAttack()
    {
        // One second of grace after spawning before the first shot.
        yield return new WaitForSeconds(1f);

        while(true)
        {
            // Check if the maintenance is stopped
            if(!isAttacking)
            {
                DamageSource ds = poolManager.GetDamageSource(damageSourceId);
                if(ds != null)
                {
                    ds.gameObject.SetActive(true);
                    audioEntity.Play("shoot");

                    // The integer Random.Range gives a yaw of -50 to 49 degrees around the
                    // flattened direction to the centre.
                    Vector3 dir = Quaternion.AngleAxis(Random.Range(-50, 50), Vector3.up) * (centerRadius.transform.position - transform.position);
                    dir.y = 0f;

                    // Set the projectile data
                    ProjectileBehaviour projectile = (ProjectileBehaviour)ds;
                    projectile.Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
                    projectile.ChangeDeflectable(false);
                }
            }

            // The wait also happens while attacking or when the pool is empty, so firing resumes
            // on the attack-rate schedule.
            yield return new WaitForSeconds(GetCurrentAttackRate());
        }
    }
    #endregion

    #region Quick Spin
    /// <summary>
    /// Each spin lays a ring of stationary bullets around the centre with two gaps, waits, then
    /// launches them all inward at once.
    /// </summary>
    private IEnumerator QuickSpin()
    {
        // Create all bullets
        List<ProjectileBehaviour> projectiles = new List<ProjectileBehaviour>();
        // Even spacing: for example, 12 bullets put one every 30 degrees.
        float angle = 360f / spinNumBullets;

        anim.SetTrigger("Hide");
        audioEntity.Play("hide");
        splash.Play();

        // Repeat the movement of the bullet radius to create the attack
        for(int j = 0; j < numSpins; j++)
        {
            centerRadius.SetSpeed(0f);
            yield return new WaitForSeconds(0.5f);

            // Select range where the bullets dont spawn
            int halfBullets = (int)(spinNumBullets * 0.5f);
            // With 12 bullets and a door of 2: halfBullets is 6, the first gap starts at 0-3 and
            // the second at 6-9, because integer Range excludes its maximum.
            int removeIndexStart = Random.Range(0, halfBullets - spinNumDoor);
            int removeIndexEnd = Random.Range(halfBullets, spinNumBullets - spinNumDoor);

            for(int i = 0; i < spinNumBullets; i++)
            {
                DamageSource ds = poolManager.GetDamageSource(damageSourceId);
                if(ds != null)
                {
                    // Check the spawning index
                    if(i >= removeIndexStart && i <= removeIndexStart + spinNumDoor)
                    {
                        continue;
                    }

                    if(i >= removeIndexEnd && i <= removeIndexEnd + spinNumDoor)
                    {
                        continue;
                    }

                    ds.gameObject.SetActive(true);

                    Vector3 pos = Vector3.zero;
                    // A ring point radius units from the centre, rotated from the boss's forward
                    // by angle * i and raised to the fire point's height.
                    pos = centerRadius.transform.position + Quaternion.AngleAxis(angle * i, Vector3.up) * transform.forward * radius;
                    pos.y = firePoint.position.y;

                    Vector3 dir = centerRadius.transform.position - pos;
                    dir.y = 0f;

                    // Set the projectile data
                    ProjectileBehaviour projectile = (ProjectileBehaviour)ds;
                    // Zero speed and zero damage keep the bullet hanging harmlessly until the
                    // relaunch below.
                    projectile.Shoot(pos, dir, 0f, 0f, false);
                    projectile.ChangeDeflectable(false);

                    projectiles.Add(projectile);
                }
            }
            yield return new WaitForSeconds(1f);

            // Shoot all projectiles
            foreach(ProjectileBehaviour projectile in projectiles)
            {
                // Relaunches each bullet from where it sits, along its stored inward direction,
                // with real speed and damage.
                projectile.Shoot(projectile.GetPosition(), projectile.GetDirection(), GetCurrentBulletSpeed(), GetCurrentDamage(), true);
            }
            // Clearing the list ensures the next spin launches only its own bullets.
            projectiles.Clear();

            yield return new WaitForSeconds(timeBtwSpins);
        }

        // Restore movement at the end
        centerRadius.SetSpeed(GetCurrentSpeed());
        EndAttack();
    }
    #endregion

    #region Dolhpin jumps
    private IEnumerator DolphinJumps()
    {
        centerRadius.SetSpeed(0f);
        anim.SetTrigger("Hide");
        audioEntity.Play("hide");
        splash.Play();

        yield return new WaitForSeconds(2f);
        for(int i = 0; i < numJumps; i++)
        {
            // Jump to random position
            transform.localPosition = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up) * transform.forward * radius;

            LookAtMovingDirection();
            // The Jump animation drives the shots through JumpShootEvent, which calls JumpShoot.
            anim.Play("Jump", -1, 0f);
            audioEntity.Play("appear");
            splash.Play();

            yield return new WaitForSeconds(timeBtwJumps);
        }
        centerRadius.SetSpeed(GetCurrentSpeed());

        EndAttack();
    }

    public void JumpShoot()
    {
        // With jumpAngle 60 and 4 bullets, the step is 15 and the offsets are -30, -15, 0 and 15.
        // The last bullet stops one step short of +30.
        float beginAngle = jumpAngle * -0.5f;
        float increaseAngle = jumpAngle / jumpNumBullets;

        for(int i = 0; i < jumpNumBullets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            if(ds != null)
            {
                ds.gameObject.SetActive(true);

                // Aims at the centre from the fire point, flattened, before the fan rotation is
                // applied.
                Vector3 dir = centerRadius.transform.position - firePoint.position;
                dir.y = 0f;
                dir = Quaternion.AngleAxis(beginAngle + (increaseAngle * i), Vector3.up) * dir;

                // Set the projectile data
                ProjectileBehaviour projectile = (ProjectileBehaviour)ds;
                projectile.Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
                projectile.ChangeDeflectable(false);
            }
        }
    }
    #endregion

    #region Big bullets
    private IEnumerator BigBullet()
    {
        anim.SetTrigger("Hide");
        audioEntity.Play("hide");
        splash.Play();

        yield return new WaitForSeconds(2f);

        centerRadius.SetSpeed(0f);
        anim.Play("Emerge", -1, 0f);
        audioEntity.Play("appear");

        // Unlike LookAtMovingDirection, this faces the boss inward towards the centre while it
        // fires.
        Vector3 dir = centerRadius.transform.localPosition - transform.localPosition;
        dir.y = 0;
        LookAtPosition(transform.position + (dir * 5f));

        yield return new WaitForSeconds(1f);

        for(int i = 0; i < numBigBullets; i++)
        {
            // Start animation
            anim.Play("Shoot", -1, 0f);
            audioEntity.Play("bigShoot");
            
            yield return new WaitForSeconds(timeBtwBigBullets);
        }

        // The boss stays exposed, where its own orbit bullets can hit it, before it hides again.
        yield return new WaitForSeconds(timeExposed);

        // To hide
        anim.Play("Hide", -1, 0f);
        audioEntity.Play("hide");
        splash.Play();

        yield return new WaitForSeconds(2f);
        centerRadius.SetSpeed(GetCurrentSpeed());

        EndAttack();
    }

    public void BigBulletShoot()
    {
        // The unnormalised world direction to the centre, so a sideways offset of fixed size bends
        // the aim less when the centre is far away.
        Vector3 dir = centerRadius.transform.position - transform.position;
        dir.y = 0f;

        // Get the offset axis
        Vector3 offsetAxis = Vector3.Cross(dir, Vector3.up).normalized;

        DamageSource ds = poolManager.GetDamageSource(bulletBigOrbitId);
        if(ds != null)
        {
            ds.gameObject.SetActive(true);

            // Add distance offset
            Vector3 offset = offsetAxis * UnityEngine.Random.Range(-distanceOffset * 0.5f, distanceOffset * 0.5f);

            // Set the projectile data
            ProjectileBehaviour projectile = (ProjectileBehaviour)ds;
            projectile.Shoot(firePoint.position, dir + offset, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
        }
    }
    #endregion

    protected override void OnDamageSourceEnemyCollide(OnDamageSourceEnemyCollide eventData)
    {
        // Damage check
        DamageSource ds = eventData.DamageSource;

        // Hits on any other hitbox are not this boss's concern.
        if(eventData.EnemyHitbox != hitBox)
        {
            return;
        }

        // Check the damage source is the orbit bullets
        if(ds.GetId() == bulletBigOrbitId)
        {
            ForceReceiveDamage(bigBulletDamage);
        }
    }
}
