/*
 * Drives a suicide-charger enemy that paths toward its target and, once within stopDistance,
 * starts an attack animation whose events first lock in a straight charge and then start it. While
 * charging, CheckJump pushes the rigidbody at a fixed velocity and counts down the locked
 * distance. When that distance reaches zero, Shoot spawns a pooled explosion. Non-elite bombs die
 * in the blast, while elites reset to idle and are stunned instead.
 */
using UnityEngine;
using Dorradex.Managers;

public class BloodBomb : EnemyBehaviour
{
    private float jumpSpeed;
    private float explosionRange;
    private Vector3 chargeVelocity;
    private float jumpDistance;
    private bool isJumping;
    /// <summary>
    /// Pool id of the explosion damage source registered in Start; Shoot fetches instances by this
    /// id.
    /// </summary>
    private int explosionId;


    [Header("BLOOD BOMB")]
    [SerializeField] private GameObject explosionDS;
    [SerializeField] private ParticleSystem blinkPS;
    [SerializeField] private ParticleSystem readyToJumpPS;

    protected override void GetStatsDataNormal()
    {
        base.GetStatsDataNormal();
        jumpSpeed = enemyData.variables[0];
        explosionRange = enemyData.variables[1];
    }
    protected override void Start()
    {
        base.Start();
        // The explosion prefab is instantiated once under entityRoot and handed to the pool
        // manager, and only its id is kept for later lookups.
        DamageSource ds = Instantiate(explosionDS, entityRoot).GetComponent<DamageSource>();
        poolManager.AddDamageSource(ds.gameObject, 2, true, -1);
        explosionId = ds.GetId();
    }
    public override void Init()
    {
        base.Init();
        isJumping = false;
        isAttacking = false;
        rb.velocity = Vector3.zero;
        rb.isKinematic = true;
        blinkPS.Play();
    }
    protected override void UpdateBehaviour()
    {
        if (!isAttacking)
        {
            SpotTarget();

            if (IsPathCompleted())
            {
                audioEntity.Stop("walk");
                Move();
            }
            if ((target - transform.position).magnitude <= stopDistance)
            {
                AttackTrigger();
            }
        }
        // CheckJump runs every frame of the charge, even though isAttacking has already stopped
        // the path and attack logic above.
        if (isJumping)
        {
            CheckJump();
        }
        else
        {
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
                audioEntity.Play("walk");
            }
            else if ((idleTimer -= Time.deltaTime) <= 0)
            {
                UpdatePath();
                audioEntity.Play("walk");
                idleTimer = Random.Range(minIdleTime, maxIdleTime);
            }
        }
    }
    protected override void AttackTrigger()
    {
        if (basicStats.canAttack)
        {
            ResetPath();
            anim.SetTrigger("isShooting");
            audioEntity.Play("charge");
            isAttacking = true;
        }
    }
    public void Jump()
    {
        isJumping = true;
    }
    /// <summary>
    /// Called from an animation event before Jump. It freezes the charge direction and length at
    /// the target's current position, so later target movement does not steer the charge. CheckJump
    /// depends on both values being set here.
    /// </summary>
    public void SetDistance()
    {
        chargeVelocity = (target - transform.position).normalized * jumpSpeed;
        jumpDistance = Vector3.Distance(target, transform.position);
        blinkPS.Stop();
        readyToJumpPS.Play();
    }
    private void CheckJump()
    {
        // Being rooted stops movement by making the body kinematic, but the distance still counts
        // down, so a rooted bomb explodes where it stands once the charge time has passed.
        rb.isKinematic = alteredStates.IsRooted;
        rb.velocity = alteredStates.IsRooted ? Vector3.zero : chargeVelocity;
        // Distance shrinks at jumpSpeed per second, the same as the velocity magnitude; a target 6
        // units away with jumpSpeed 12 detonates after about 0.5 s.
        jumpDistance -= Time.deltaTime * jumpSpeed;
        if (jumpDistance <= 0)
        {
            Shoot();
        }
    }
    public override void Shoot()
    {
        base.Shoot();
        DamageSource ds = poolManager.GetDamageSource(explosionId);

        if (ds != null)
        {
            ds.gameObject.SetActive(true);
            ds.SetPosition(transform.position);
            ds.SetDamage(GetCurrentDamage());
            ds.SetSize(explosionRange);
        }

        // Elites survive the blast: the charge state and physics are cleared, the animator jumps
        // straight to Idle, and a 1.5 s stun is applied.
        if (isElite)
        {
            isJumping = false;
            isAttacking = false;
            rb.velocity = Vector3.zero;
            rb.isKinematic = true;
            anim.Play("Idle");
            alteredStates.ApplyStun(1.5f, false);
        }
        else
        {
            KillEnemy(ds);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        audioEntity.Stop("walk");
    }
}
