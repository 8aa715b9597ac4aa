/*
 * Drives one pooled enemy. It loads difficulty-scaled stats, wanders or chases the run's target on
 * the NavMesh, spots the target through a sight cone, attacks through animator triggers, and takes
 * damage. On each physics step, unless the enemy is dead, spawning, stunned or the run is over, it
 * refreshes the target position from RunManager and UpdateBehaviour runs sight, then attack or
 * movement, then rotation. Damage comes in through the collision event or ForceReceiveDamage, and
 * Ouch reduces it, applies it and may kill. Init runs after the enemy leaves the pool, and
 * OnDisable clears per-life state for the next Init.
 */
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.AI;

public class EnemyBehaviour : Entity
{
    protected ProgressionManager progression;
    protected EnemyData enemyData;
    protected EnemyVisualEffects visualEffects;
    protected EnemyAlteredStates alteredStates;

    protected NavMeshAgent agent;
    protected Vector3 destination;
    protected Vector3 wanderCenter;

    /// <summary>
    /// Set by OnRunCompleted and not cleared by this code, so behaviour stays stopped from then on.
    /// </summary>
    protected bool runFinished = false;
    /// <summary>
    /// Seconds the enemy keeps following after losing sight of the target, or after a player source
    /// hits it.
    /// </summary>
    protected float timeAware = 15f;
    /// <summary>
    /// Inside this distance a chase leg points away from the target instead of toward it.
    /// </summary>
    protected float stopDistance;
    protected float minTravelDist = 5f;
    protected float maxTravelDist = 8f;
    protected float rotationSpeed;
    protected float minIdleTime = 1f;
    protected float maxIdleTime = 2f;
    /// <summary>
    /// Pool id of this enemy's damage source prefab, recorded in Start.
    /// </summary>
    protected int damageSourceId;
    /// <summary>
    /// isAttacking lasts from AttackTrigger to EndAttack. targetSpotted means the target has been
    /// visible for longer than the sight delay. followingTarget means sight was lost but awareTimer
    /// is still above zero.
    /// </summary>
    protected bool isAttacking;
    protected bool targetSpotted;
    protected bool followingTarget;
    protected float initMaxSight;
    protected bool isElite;

    /// <summary>
    /// delayTimer gathers visible time, idleTimer counts down to the next leg, awareTimer counts
    /// down the follow time, and attackTimer counts down the attack cooldown.
    /// </summary>
    protected float delayTimer;
    protected float idleTimer;
    protected float awareTimer;
    protected float attackTimer;
    protected float contactDamage;

    [Header("ENEMY")]
    [SerializeField] protected GameObject eliteMesh;

    [SerializeField] protected EnemyType enemyType;
    [SerializeField] protected World deathType;
    [SerializeField] protected EnemyHud enemyHud;
    [SerializeField] protected Transform rotationRoot;
    [SerializeField] protected GameObject damageSource;
    /// <summary>
    /// How many copies of the damage source the pool is asked to hold.
    /// </summary>
    [SerializeField] protected int numInstances;

    [SerializeField] protected ParticleSystem enemyHitPS;
    [SerializeField] protected SightStats sightStats;

    /// <summary>
    /// The id must come from enemyType before enemyData is looked up with it. FixedUpdate and
    /// EndAttack read alteredStates without a null check, so the prefab needs an
    /// EnemyAlteredStates.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        SetIdBasedOnEntityType();

        if (TryGetComponent<NavMeshAgent>(out var agent))
            this.agent = agent;

        if (TryGetComponent<EnemyVisualEffects>(out var visualEffects))
            this.visualEffects = visualEffects;

        if (TryGetComponent<EnemyAlteredStates>(out var alteredStates))
            this.alteredStates = alteredStates;

        progression = AppController.Instance.GetProgressionManager();
        enemyData = AppController.Instance.GetStatsManager().GetEnemyData(id);
        entityRoot = WorldManager.Instance.GetEnemyRoot();

        eventBus.Subscribe<OnDamageSourceEnemyCollide>(OnDamageSourceEnemyCollide);
        eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
    }

    /// <summary>
    /// Creates one copy of the damage source under the enemy root so it can be registered with the
    /// pool; only its id is kept.
    /// </summary>
    protected override void Start()
    {
        if(damageSource != null)
        {
            DamageSource ds = Instantiate(damageSource, entityRoot).GetComponent<DamageSource>();
            poolManager.AddDamageSource(ds.gameObject, numInstances);
            damageSourceId = ds.GetId();
        }
    }

    public virtual void TransformToElite()
    {
        isElite = true;
    }

    /// <summary>
    /// Normal stats always load first, and elite stats build on them. The wander center is set to
    /// the current position, so wandering stays around the spawn point.
    /// </summary>
    public virtual void Init()
    {
        GetStatsDataNormal();

        if (isElite)
        {
            GetStatsDataElite();
        }

        InitHud();
        UpdateHud();
        UpdateTarget();
        LookAtPosition(target);
        idleTimer = Random.Range(minIdleTime, maxIdleTime);
        destination = transform.position;
        wanderCenter = transform.position;     
    }

    /// <summary>
    /// Difficulty increments are percentages, and the cast truncates. Example: 100 health with
    /// hpIncrement 25 gives 100 + 25 = 125, while 10 health at 15% gains only 1. This method also
    /// activates the object and sets back any elite scale left from a previous life.
    /// </summary>
    protected virtual void GetStatsDataNormal()
    {
        gameObject.SetActive(true);

        if (rotationRoot != null) rotationRoot.localScale = Vector3.one;

        basicStats.maxHealth = enemyData.health;
        basicStats.maxHealth += (int)((enemyData.health * progression.GetDifficultyProgressionOnCurrentWorld("hpIncrement")) * 0.01f);
        basicStats.speed = enemyData.speed;

        basicStats.damage = enemyData.damage;
        basicStats.damage += (int)((enemyData.damage * progression.GetDifficultyProgressionOnCurrentWorld("damageIncrement")) * 0.01f);
        basicStats.attackRate = enemyData.attackRate;
        basicStats.bulletSpeed = enemyData.bulletSpeed;

        sightStats.angle = enemyData.sightAngle;
        sightStats.maxRadius = enemyData.sightMaxDistance;
        sightStats.minRadius= enemyData.sightMinDistance;
        sightStats.delay = enemyData.sightDelay;

        contactDamage = enemyData.contactDamage;
        stopDistance = enemyData.stopDistance;
        rotationSpeed = enemyData.rotationSpeed;
        initMaxSight = sightStats.maxRadius;

        basicStats.currentHealth = basicStats.maxHealth;
    }

    /// <summary>
    /// Applies only when the prefab has an elite mesh, the same test CanBeElite uses. It doubles
    /// the value that is already scaled, so 125 becomes 250.
    /// </summary>
    protected virtual void GetStatsDataElite()
    {
        if(eliteMesh != null)
        {
            eliteMesh.SetActive(true);

            if (rotationRoot != null) rotationRoot.localScale = 1.25f * Vector3.one;

            basicStats.maxHealth *= 2;
            basicStats.currentHealth = basicStats.maxHealth;
        }
    }

    protected virtual void FixedUpdate()
    {
        if (basicStats.currentHealth > 0 && !isSpawning && !alteredStates.IsStunned && !runFinished)
        {
            UpdateTarget();
            UpdateBehaviour();
        }
    }

    /// <summary>
    /// Clears per-life state so a pooled enemy starts clean; Init sets health again.
    /// </summary>
    protected virtual void OnDisable()
    {
        ResetPath();
        ResetAllAnimTriggers();

        isElite = false;
        if (eliteMesh != null) eliteMesh.SetActive(false);

        basicStats.attackRateIncrement = 0;
        basicStats.bulletSpeedIncrement = 0;
        basicStats.damageIncrement = 0;

        sightStats.canSee = true;
        isAttacking = false;
        targetSpotted = false;
        followingTarget = false;
        delayTimer = 0;
        awareTimer = 0;
        attackTimer = 0;
    }

    /// <summary>
    /// Contact damage applies only to the Player Combat layer, and only while the enemy is alive
    /// and not spawning.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.layer == LayerMask.NameToLayer("Player Combat") && basicStats.currentHealth > 0 && !isSpawning)
        {
            ApplyContactDamageToPlayer();
        }
    }

    protected virtual void OnDestroy()
    {
        eventBus.Unsubscribe<OnDamageSourceEnemyCollide>(OnDamageSourceEnemyCollide);
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
    }

    private void SetIdBasedOnEntityType()
    {
        id = (int)enemyType;
    }

    /// <summary>
    /// Between Spawn and EndSpawn, damage is blocked and FixedUpdate does nothing; OnEnemySpawn is
    /// published when the phase ends.
    /// </summary>
    public virtual void Spawn()
    {
        canReceiveDamage = false;
        isSpawning = true;

        if(audioEntity != null)
        {
            audioEntity.Play("spawn");
        }
    }

    public virtual void EndSpawn()
    {
        canReceiveDamage = true;
        isSpawning = false;

        eventBus.Publish(new OnEnemySpawn(this));
    }

    /// <summary>
    /// With no target, canSee turns false and target keeps its last value; SpotTarget then drops
    /// all awareness.
    /// </summary>
    protected void UpdateTarget()
    {
        Transform enemyTarget = RunManager.Instance.GetEnemyTarget();
        sightStats.canSee = enemyTarget != null;
        if (sightStats.canSee)
        {
            target = enemyTarget.position;
        }
    }

    /// <summary>
    /// Attacking takes priority over moving. Because &amp;&amp; short-circuits, the attack timer
    /// counts down only while the target is spotted. New legs are issued only once the agent has
    /// arrived. Rotation runs on every step.
    /// </summary>
    protected virtual void UpdateBehaviour()
    {
        SpotTarget();

        if (!isAttacking)
        {
            if (targetSpotted && (attackTimer -= Time.deltaTime) < 0)
            {
                AttackTrigger();
            }
            else
            {
                if (IsPathCompleted())
                {
                    Move();
                }
            }
        }

        Rotate();
    }

    /// <summary>
    /// The idle wait is armed again only while the target is actually in view. A follower that has
    /// lost sight keeps idleTimer at or below zero, so it starts each new leg as soon as the last
    /// one ends. EndAttack calls this method by name through Invoke.
    /// </summary>
    protected virtual void Move()
    {
        if (basicStats.canMove)
        {
            if((idleTimer -= Time.deltaTime) <= 0)
            {
                if (targetSpotted || followingTarget)
                {
                    UpdatePath(true);

                    if (targetSpotted)
                    {
                        idleTimer = Random.Range(minIdleTime, maxIdleTime);
                    }
                }
                else
                {
                    UpdatePath(false);
                    idleTimer = Random.Range(minIdleTime, maxIdleTime);
                }
            }
        }
    }

    /// <summary>
    /// A chase leg goes dist units toward the target, turned up to 30° to either side; inside
    /// stopDistance the leg is reversed. Example: target 3 away, stopDistance 5, dist 6 gives a
    /// point about 6 units on the far side. A wander leg picks a point on a circle of radius dist
    /// around wanderCenter. The point snaps to the Floor area within dist, and the agent is given
    /// the destination only if a complete path exists.
    /// </summary>
    protected void UpdatePath(bool followTarget = false)
    {
        float dist = Random.Range(minTravelDist, maxTravelDist);

        if (followTarget)
        {
            Vector3 targetDir = target - transform.position;
            Vector3 nextPos = Quaternion.AngleAxis(Random.Range(-30f, 30f), Vector3.up) * targetDir.normalized * dist;

            if(targetDir.magnitude < stopDistance)
                nextPos = -nextPos;

            destination = nextPos + transform.position;
        }
        else
        {
            Vector2 rnd = Random.insideUnitCircle.normalized * dist;
            destination = new Vector3(rnd.x, 0, rnd.y) + wanderCenter;
        }

        int areaMask = 1 << NavMesh.GetAreaFromName("Floor");

        if(NavMesh.SamplePosition(destination, out NavMeshHit hit, dist, areaMask))
        {
            destination = hit.position;
        }

        NavMeshPath path = new NavMeshPath();
        NavMesh.CalculatePath(transform.position, destination, areaMask, path);
        
        if(path.status == NavMeshPathStatus.PathComplete)
        {
            agent.speed = GetCurrentSpeed();
            agent.SetDestination(destination);
            Debug.DrawLine(transform.position, destination, Color.yellow, 2);
        }
            
    }

    /// <summary>
    /// Faces the target while attacking or while standing with the target spotted; otherwise it
    /// faces the destination. RotateTowards takes radians, so the speed is converted. Example:
    /// 180°/s over a 0.02 s step turns at most 3.6°.
    /// </summary>
    protected virtual void Rotate()
    {
        if (basicStats.canRotate)
        {
            Vector3 dirToLook;

            if (isAttacking || (IsPathCompleted() && targetSpotted))
            {
                dirToLook = target - transform.position;
            }
            else
            {
                dirToLook = destination - transform.position;
            }

            dirToLook.y = 0;

            float maxDegreesDelta = rotationSpeed * Mathf.Deg2Rad * Time.deltaTime;
            dirToLook = Vector3.RotateTowards(rotationRoot.forward, dirToLook, maxDegreesDelta, 0);

            rotationRoot.localRotation = Quaternion.LookRotation(dirToLook);
        }        
    }

    /// <summary>
    /// isAttacking stays true until EndAttack, which blocks both movement and a new attack.
    /// </summary>
    protected virtual void AttackTrigger()
    {
        if (basicStats.canAttack)
        {
            ResetPath();

            isAttacking = true;
            anim.SetTrigger("isShooting");
        }
    }

    public virtual void Shoot()
    {
        if(audioEntity != null)
        {
            audioEntity.Play("shoot", firePoint.position);
        }

        PlayShootParticles();
    }

    /// <summary>
    /// Setting idleTimer to 0 lets the next Move pick a leg at once. attackTimer starts the
    /// cooldown again from the current attack rate.
    /// </summary>
    public virtual void EndAttack()
    {
        idleTimer = 0;
        isAttacking = false;
        attackTimer = GetCurrentAttackRate();
        anim.ResetTrigger("isHit");

        if (!alteredStates.IsStunned)
            Invoke("Move", .3f);
    }

    /// <summary>
    /// The velocity is also set to zero so the agent stops instead of carrying on with its
    /// remaining speed. The agent is left alone when movement is disabled.
    /// </summary>
    public virtual void ResetPath()
    {
        if (basicStats.canMove && agent != null)
        {
            agent.ResetPath();
            agent.velocity = Vector3.zero;
        } 
        
        if(anim != null)
        {
            anim.ResetTrigger("isHit");
        }
    }    

    /// <summary>
    /// An enemy that cannot move, or whose agent is disabled, counts as arrived. pathPending is
    /// checked because remainingDistance is not valid until a requested path has been computed.
    /// </summary>
    protected bool IsPathCompleted()
    {
        return basicStats.canMove ?
            !agent.enabled || (agent.remainingDistance <= agent.stoppingDistance && !agent.pathPending) : 
            true;
    }

    /// <summary>
    /// Sight needs a distance strictly between the min and max radius, an angle within half the
    /// cone (an angle of 90 allows 45° either side), and a clear line past Obstacles. The target
    /// must stay visible for longer than delay. delayTimer resets only when a follower times out or
    /// the target disappears, so short sightings add up. Once out of sight, a follower whose
    /// awareTimer reaches zero stops and centers its wandering on the spot where it lost the
    /// target.
    /// </summary>
    protected void SpotTarget()
    {
        if (sightStats.canSee)
        {
            float distance = (transform.position - target).magnitude;
            Vector3 dirToTarget = (target - transform.position).normalized;

            if (distance < sightStats.maxRadius && distance > sightStats.minRadius
                && Vector3.Angle(rotationRoot.forward, dirToTarget) < sightStats.angle / 2
                && !Physics.Raycast(transform.position, dirToTarget, distance, 1 << LayerMask.NameToLayer("Obstacles")))
            {
                delayTimer += Time.deltaTime;

                if (delayTimer > sightStats.delay)
                {
                    awareTimer = timeAware;

                    if (!targetSpotted && !followingTarget)
                        ResetPath();

                    targetSpotted = true;
                    followingTarget = false;
                }
            }
            else
            {
                targetSpotted = false;
                awareTimer -= Time.deltaTime;

                if (awareTimer <= 0)
                {
                    if (followingTarget)
                    {
                        wanderCenter = transform.position;
                        ResetPath();

                        followingTarget = false;
                        delayTimer = 0;
                    }
                }
                else
                {
                    followingTarget = true;
                }
            }
        }
        else
        {
            if(followingTarget || targetSpotted)
                ResetPath();

            delayTimer = 0;
            targetSpotted = false;
            followingTarget = false;
        }
    }

    public void ReceiveDamage(DamageSource ds)
    {
        Ouch(ds, ds.GetDamage());
    }

    /// <summary>
    /// Uses RunManager's shared forced damage source, which here covers purify ticks and knockback
    /// impacts.
    /// </summary>
    public void ForceReceiveDamage(float damageReceived)
    {
        Ouch(RunManager.Instance.GetForcedDS(), damageReceived);
    }

    /// <summary>
    /// damageReduction is a percentage: 30 turns 50 damage into 35, and a negative value raises the
    /// damage. HitEnemy runs even under godMode. Health drops by the truncated amount, so 0.9
    /// damage removes nothing. The second check kills the enemy once health is at or below zero.
    /// </summary>
    private void Ouch(DamageSource ds, float damageReceived)
    {
        if (canReceiveDamage && basicStats.currentHealth > 0)
        {
            damageReceived -= damageReceived * damageReduction * 0.01f;

            HitEnemy(ds, damageReceived);

            if (!godMode)
            {
                if (basicStats.currentHealth > 0)
                {
                    basicStats.currentHealth -= (int)damageReceived;
                    UpdateHud(damageReceived);
                }

                if (basicStats.currentHealth <= 0)
                {
                    KillEnemy(ds);
                }
            }
        }
    }

    /// <summary>
    /// Visual and audio feedback needs positive damage, and the hit trigger is skipped during an
    /// attack. OnEnemyHit is published for every call.
    /// </summary>
    protected virtual void HitEnemy(DamageSource ds, float damageReceived)
    {
        if(damageReceived > 0)
        {
            if (!isAttacking && anim != null)
            {
                anim.SetTrigger("isHit");
            }

            if(enemyHitPS != null)
            {
                enemyHitPS.Play();
            }

            if (visualEffects != null)
            {
                visualEffects.ActivateHitEffect();
            }

            if (audioEntity != null)
            {
                audioEntity.Play("hit");
            }
        }

        eventBus.Publish(new OnEnemyHit(this, ds));
    }   

    /// <summary>
    /// Setting health to zero stops both Ouch and FixedUpdate from acting again. ds may be null in
    /// the death event.
    /// </summary>
    public virtual void KillEnemy(DamageSource ds = null)
    {
        basicStats.currentHealth = 0;

        if (audioEntity != null)
        {
            audioEntity.Play("death");
        }

        DisableEntity();

        eventBus.Publish(new OnEnemyDeath(this, ds));
    }

    public override void Heal(float healthToAdd, bool revived = false)
    {
        base.Heal(healthToAdd, revived);
        eventBus.Publish(new OnEnemyHeal(this));
    }

    /// <summary>
    /// isMoving updates only while the enemy can move, so a rooted enemy keeps its last value.
    /// </summary>
    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();

        if(alteredStates != null)
        {
            anim.SetBool("isStunned", alteredStates.IsStunned);
        }

        if(basicStats.canMove)
        {
            anim.SetBool("isMoving", agent.velocity != Vector3.zero);
        }
    }

    protected void ResetAllAnimTriggers()
    {
        if(anim != null)
        {
            foreach (var animParam in anim.parameters)
            {
                if (animParam.type == AnimatorControllerParameterType.Trigger)
                    anim.ResetTrigger(animParam.name);
            }
        }
    }

    /// <summary>
    /// Turns instantly, unlike Rotate. The height is flattened so the enemy only yaws.
    /// </summary>
    protected void LookAtPosition(Vector3 position)
    {
        if (sightStats.canSee && basicStats.canRotate)
        {
            Vector3 dirToLook = position - transform.position;
            dirToLook.y = 0;

            rotationRoot.localRotation = Quaternion.LookRotation(dirToLook, rotationRoot.up);
        }
    }

    protected virtual void ApplyContactDamageToPlayer()
    {
        eventBus.Publish(new OnPlayerEnemyCollide(contactDamage, true));
    }

    /// <summary>
    /// Only player sources that hit this hitbox count, and each hit refreshes awareness just as a
    /// sighting does. While the shield is up, a projectile marked as deflected by the player is
    /// ignored completely. Other projectiles that neither pierce nor bounce are destroyed before
    /// the damage is applied.
    /// </summary>
    protected virtual void OnDamageSourceEnemyCollide(OnDamageSourceEnemyCollide eventData)
    {
        DamageSource ds = eventData.DamageSource;

        if (eventData.EnemyHitbox == hitBox && ds.GetSource() == Source.Player)
        {
            awareTimer = timeAware;

            if (gameObject.activeInHierarchy && !targetSpotted && !followingTarget)
            {
                ResetPath();
            }    

            if (ds.GetDamageType() == DamageType.Projectile)
            {
                ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)ds;

                if(alteredStates.IsShielded)
                {
                    if (projectileBehaviour.EnemyProjDeflectedByPlayer) return;
                }

                if(!projectileBehaviour.IsPiercing() && !projectileBehaviour.IsBouncingWithEnemies())
                {
                    projectileBehaviour.Destroy();
                }
            }

            ReceiveDamage(ds);
        }
    }

    /// <summary>
    /// StopAllCoroutines affects only this component, not EnemyAlteredStates.
    /// </summary>
    private void OnRunCompleted(OnRunCompleted eventData)
    {
        runFinished = true;
        StopAllCoroutines();
        if (audioEntity != null)
            audioEntity.StopAll();
    }

    public EnemyType GetEnemyType()
    {
        return enemyType;
    }

    public override void UpdateHealthBar()
    {
        UpdateHud();
    }

    protected virtual void InitHud()
    {
        if(enemyHud != null)
        {
            enemyHud.Initialize(isElite);
        }
    }

    /// <summary>
    /// Defaults to 0 for refreshes that come without a hit.
    /// </summary>
    protected virtual void UpdateHud(float damageReceived = 0)
    {

        if (enemyHud != null)
        {
            enemyHud.UpdateHud(damageReceived);
        }
    }

    public EnemyVisualEffects GetVisualEffects() => visualEffects;
    public ParticleSystem GetHitParticleSystem() => enemyHitPS;
    public EnemyAlteredStates GetAlteredStates() => alteredStates;
    /// <summary>
    /// Uses the same condition that GetStatsDataElite needs before it applies elite stats.
    /// </summary>
    public bool CanBeElite() => eliteMesh != null;
    public World GetDeathType() => deathType;

    protected virtual void PlayWanderingSound() { }
    protected virtual void PlayShootParticles() { }
}
