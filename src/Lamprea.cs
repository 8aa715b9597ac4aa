/*
 * Runs an enemy that drains the spotted target through a beam while it is within suckRadius, and
 * grows as it drains. Each frame in range adds to suckTimer and scales health, speed, damage,
 * attack rate, bullet speed and size linearly from the values captured in Init. Shoot and
 * KillEnemy both fire a 360-degree burst whose bullet count grows with the drain, and
 * ResetSuckStats returns everything to the captured values.
 */
using UnityEngine;
using Dorradex.Managers;

public class Lamprea : EnemyBehaviour
{
    [Header("LAMPREA")]
    [SerializeField]
    private GameObject suckBloodDS;
    [SerializeField]
    private ParticleSystem suckBloodPS;

    private float suckRadius;
    private float suckDamage;
    private float suckMaxTime;

    private int rateInc;
    private float healthInc;
    private float bulletSpeedInc;
    private float speedInc;
    private float damageInc;
    private float scaleInc;

    private int bulletAmountMin;
    private int bulletAmountMax;

    private float suckTimer;
    private float initMaxHealth;
    private float initRate;
    private float initBulletSpeed;
    private float initDamage;
    private float initSpeed;
    private Vector3 initScale;

    private LaserBehaviour suckBlood;

    protected override void Awake()
    {
        base.Awake();
        // The beam is created once under entityRoot and reused; OnDisable, ResetSuckStats and the
        // out-of-range branch only deactivate it.
        suckBlood = Instantiate(suckBloodDS, entityRoot).GetComponent<LaserBehaviour>();
    }
    protected override void GetStatsDataNormal()
    {
        base.GetStatsDataNormal();

        suckRadius = enemyData.variables[0];
        suckDamage = enemyData.variables[1];
        suckMaxTime = enemyData.variables[2];
        
        rateInc = (int) enemyData.variables[3];
        healthInc = enemyData.variables[4];
        bulletSpeedInc = enemyData.variables[5];
        speedInc = enemyData.variables[6];
        damageInc = enemyData.variables[7];
        scaleInc = enemyData.variables[8];

        bulletAmountMin = (int) enemyData.variables[9];
        bulletAmountMax = (int) enemyData.variables[10];

        // The beam deals no damage by default. GetStatsDataElite sets it to suckDamage, so
        // suckDamage must already be read by this point.
        suckBlood.SetDamage(0f);
    }
    protected override void GetStatsDataElite()
    {
        base.GetStatsDataElite();
        suckBlood.SetDamage(suckDamage);
    }
    public override void Init()
    {
        base.Init();
        
        // These base values are what every growth step and ResetSuckStats measure from. The
        // increments are added on top of them and never compounded.
        initMaxHealth = basicStats.maxHealth;
        initSpeed = basicStats.speed;
        initDamage = basicStats.damage;
        initRate = basicStats.attackRate;
        initBulletSpeed = basicStats.bulletSpeed;
        initScale = rotationRoot.localScale;

        ResetSuckStats();
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        suckBlood.gameObject.SetActive(false);
    }
    protected override void UpdateBehaviour()
    {
        SpotTarget();
        if(IsPathCompleted())
        {
            Move();
        }

        Rotate();

        CheckSuckBlood();
    }
    protected override void Move()
    {
        if(!basicStats.canMove)
        {
            return;
        }

        if (targetSpotted || followingTarget)
        {
            UpdatePath(true);
        }
        else if ((idleTimer -= Time.deltaTime) <= 0)
        {
            UpdatePath(false);
            idleTimer = Random.Range(minIdleTime, maxIdleTime);
        }
    }
    protected override void HitEnemy(DamageSource ds, float damageReceived)
    {
        base.HitEnemy(ds, damageReceived);

        // Only a hit that leaves the lamprea alive reacts here. At a full drain timer an elite is
        // reset to base stats and a normal one is killed; otherwise the hit starts an attack.
        if(basicStats.currentHealth > 0)
        {
            if(suckTimer >= suckMaxTime)
            {
                if(isElite)
                {
                    ResetSuckStats();
                }
                else
                {
                    KillEnemy(ds);
                }
            }
            else
            {
                AttackTrigger();
            }
        }
    }
    public override void Shoot()
    {
        base.Shoot();
        Explode(360f);
        EndAttack();
    }
    public override void KillEnemy(DamageSource ds)
    {
        base.KillEnemy(ds);
        Explode(360f);
    }
    /// <summary>
    /// angle is the full spread, so 360 lets each bullet leave anywhere within ±180 degrees of the
    /// fire point's forward direction.
    /// </summary>
    private void Explode(float angle)
    {
        base.Shoot();
        float arcs = angle * 0.5f;
        int bulletRange = bulletAmountMax - bulletAmountMin;
        // Bullet count scales with drain progress: a minimum of 4, a maximum of 12 and half the
        // drain give 4 + (int)(8 * 0.5) = 8.
        int numBullets = bulletAmountMin + (int) (bulletRange * (suckTimer / suckMaxTime));

        for(int j=0; j<numBullets; j++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            if (ds != null && ds.GetDamageType() == DamageType.Projectile)
            {
                ds.gameObject.SetActive(true);
                
                Vector3 dir = Quaternion.AngleAxis(Random.Range(-arcs, arcs), Vector3.up) * firePoint.forward;                    
                ProjectileBehaviour proj = (ProjectileBehaviour) ds;
                proj.Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
            }
        }
    }
    private void CheckSuckBlood()
    {
        // If the target is lost, the drain is full, or the target is out of range, control falls
        // to the else branch, which hides the beam.
        if(targetSpotted && suckTimer < suckMaxTime && Vector3.Distance(target, transform.position) < suckRadius)
        {
            if(!suckBlood.gameObject.activeInHierarchy)
            {
                suckBlood.gameObject.SetActive(true);
                audioEntity.Play("suck");
                suckBloodPS.Play();
            }

            if(suckBlood.gameObject.activeInHierarchy)
            {
                // The beam runs from the active player's particles root to the fire point and is
                // refreshed every frame while draining.
                suckBlood.SetPositions(RunManager.Instance.GetActivePlayer().GetParticlesRoot().position, firePoint.position);
            }

            suckTimer += Time.deltaTime;
            // Draining past the maximum clamps the timer and the lamprea dies, exploding at full
            // bullet count; a dead lamprea's stats and HUD are left as they are.
            if(suckTimer > suckMaxTime)
            {
                suckTimer = suckMaxTime;
                KillEnemy(null);
                return;
            }
            
            float percentage = suckTimer / suckMaxTime;

            // Current health rises by the same amount that max health grows, so damage already
            // taken is kept: a max of 100 growing to 110 turns 60 health into 70.
            float currMaxHealth = basicStats.maxHealth;
            basicStats.maxHealth = initMaxHealth + healthInc * percentage;
            basicStats.currentHealth += (basicStats.maxHealth - currMaxHealth);

            basicStats.speed = initSpeed + speedInc * percentage;
            basicStats.damage = initDamage + damageInc * percentage;
            basicStats.attackRate = initRate + rateInc * percentage;
            basicStats.bulletSpeed = initBulletSpeed + bulletSpeedInc * percentage;

            // Size grows equally on all axes: a scaleInc of 0.5 at half drain adds 0.25 to each
            // scale component.
            rotationRoot.localScale = initScale + Vector3.one * scaleInc * percentage;

            UpdateHud();
        }
        else if(suckBlood.gameObject.activeInHierarchy)
        {
            suckBlood.gameObject.SetActive(false);
            suckBloodPS.Stop();
            audioEntity.Stop("suck");
        }
    }
    private void ResetSuckStats()
    {
        // Restores the base stats but leaves current health as it is; only maxHealth is reset.
        suckBlood.gameObject.SetActive(false);

        basicStats.maxHealth = initMaxHealth;
        basicStats.speed = initSpeed;
        basicStats.damage = initDamage;
        basicStats.attackRate = initRate;
        basicStats.bulletSpeed = initBulletSpeed;
        rotationRoot.localScale = initScale;

        // Zeroing the timer also returns the burst bullet count to its minimum.
        suckTimer = 0;
    }
}
