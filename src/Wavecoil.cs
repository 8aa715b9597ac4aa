/*
 * Runs a charging enemy. Once it has spotted its target and attackTimer runs out, it aims for
 * chargeDuration, dashes in a straight line, and fires a ring of discs at both the start and the
 * end of the dash. UpdateBehaviour does not call the base version. CheckCharge drives both phases
 * through the isCharging and hasCharged flags: while aiming, raycasts set destination and the
 * strip's length; while dashing, it forces the rigidbody velocity every frame and counts down the
 * remaining distance. EndCharge then restores rotation speed and flags and stops the body; after a
 * short delay it stuns the enemy and re-enables movement.
 */
using System.Collections;
using UnityEngine;

public class Wavecoil : EnemyBehaviour
{

    [Header("WAVECOIL")]
    [SerializeField]
    private CFX_AutoRotate rotatingWheel;
    [SerializeField]
    private SpriteRenderer chargeImage;
    [SerializeField]
    private LayerMask collisionLayer;

    [SerializeField]
    private ParticleSystem chargeSparksPS;

    private int numDiscBullets;
    private float discRadius;
    private float chargeSpeedIncrease;
    private float chargeDuration;
    private float chargeDamage;
    /// <summary>
    /// Fixed at dash start along the facing direction; rotation is locked so the dash stays
    /// straight.
    /// </summary>
    private Vector3 chargeVelocity;
    /// <summary>
    /// Remaining dash length, set from the aimed destination and reduced every frame in
    /// CheckCharge.
    /// </summary>
    private float chargeDistance;
    private bool isCharging;
    private bool hasCharged;

    protected override void GetStatsDataNormal()
    {
        base.GetStatsDataNormal();
        numDiscBullets = (int)enemyData.variables[0];
        discRadius = enemyData.variables[1];
        chargeSpeedIncrease = enemyData.variables[2];
        chargeDuration = enemyData.variables[3];
        chargeDamage = enemyData.variables[4];
    }
    protected override void UpdateBehaviour()
    {
        if (!isAttacking)
        {
            SpotTarget();

            if (IsPathCompleted())
            {
                Move();
            }

            if (targetSpotted)
            {
                // attackTimer only runs down while the target is spotted and no attack is in
                // progress.
                if ((attackTimer -= Time.deltaTime) < 0)
                {
                    AttackTrigger();
                }
            }
        }
        // Rotation continues during aiming, at double speed, but stops once the dash starts.
        if(!hasCharged)
            Rotate();

        CheckCharge();
    }
    protected override void Move()
    {
        if (basicStats.canMove)
        {
            // A seen or followed target refreshes the path on every call; otherwise a new wander
            // path is picked only when idleTimer runs out.
            if (targetSpotted || followingTarget)
            {
                UpdatePath(true);
                return;
            }
            else if ((idleTimer -= Time.deltaTime) <= 0)
            {
                UpdatePath(false);
                idleTimer = Random.Range(minIdleTime, maxIdleTime);
            }
        }
    }
    protected override void AttackTrigger()
    {
        if (!basicStats.canAttack)
            return;

        // The current path is dropped before the charge begins.
        ResetPath();
        isAttacking = true;
        StartCoroutine(Charging());
    }
    IEnumerator Charging()
    {
        rotationSpeed *= 2;
        anim.Play("Charging", -1, 0f);
        audioEntity.Play("startCharge");
        isCharging = true;
        // Stun immunity lasts through aiming and dashing and is restored in EndCharge.
        alteredStates.CanBeStunned(false);
        chargeImage.enabled = true;
        Color color = chargeImage.color;
        color.a = 0.3f;
        chargeImage.color = color;
        
        yield return new WaitForSeconds(chargeDuration);
        Charge();
    }
    public void Charge()
    {
        isCharging = false;
        hasCharged = true;
        // For example, speed 4 and chargeSpeedIncrease 3 give 12 units per second along the facing
        // direction.
        chargeVelocity = basicStats.speed * chargeSpeedIncrease * rotationRoot.forward;
        // destination holds the last raycast hit from the aiming phase.
        chargeDistance = (destination - transform.position).magnitude;    
        Color color = chargeImage.color;
        color.a = 1;
        chargeImage.color = color;
        SetCanRotate(false);
        chargeSparksPS.Play();
        audioEntity.Play("charging");
        ShootChargeRun();

    }
    private void ShootChargeRun()
    {
        base.Shoot();
        float angleBetweenBullets = 360f / numDiscBullets;
        // One coin flip per ring decides which half of the ring elites make deflectable.
        bool randomized = UnityEngine.Random.value < 0.5f;

        for (int i = 0; i < numDiscBullets; i++)
        {
            DamageSource source = poolManager.GetDamageSource(damageSourceId);

            if (source == null)
                continue;


            source.gameObject.SetActive(true);
            Vector3 directionToSpawn = Quaternion.AngleAxis(angleBetweenBullets * i, Vector3.up) * firePoint.forward;
            // Each disc starts discRadius away from firePoint and travels outward along its own
            // direction.
            Vector3 destination = firePoint.position + directionToSpawn * discRadius;

            ProjectileBehaviour projectile = source as ProjectileBehaviour;
            projectile.Shoot(destination, directionToSpawn, GetCurrentBulletSpeed(), GetCurrentDamage());

            if (isElite)
            {
                // With 6 discs, 60 degrees apart, randomized true makes the discs at 0, 60 and 120
                // deflectable; false makes those at 180, 240 and 300 deflectable.
                projectile.ChangeDeflectable(randomized ? angleBetweenBullets*i < 180 :angleBetweenBullets * i >= 180);
            }
        }
    }
    IEnumerator EndCharge()
    {
        // Undoes the doubling done in Charging.
        rotationSpeed /= 2;
        // With idleTimer at zero, Move picks a new wander path the next time it runs without a
        // target.
        idleTimer = 0;
        chargeDistance = 0;
        // These flags are cleared before the first yield, so CheckCharge does not start EndCharge
        // again on later frames.
        isAttacking = false;
        hasCharged = false;
        anim.ResetTrigger("isHit");
        isCharging = false;
        // The dash drives the body by velocity, so here it is stopped and made kinematic.
        rb.velocity = Vector3.zero;
        rb.isKinematic = true;
        alteredStates.CanBeStunned(true);
        chargeImage.enabled = false;
        ShootChargeRun();
        SetCanMove(false);
        chargeSparksPS.Stop();
        audioEntity.Stop("charging");
        audioEntity.Play("collide");
        EndAttack();

        // After 0.5 seconds the enemy stuns itself for 2 seconds, and its rotate and move flags
        // are set back on.
        yield return new WaitForSeconds(0.5f);
        alteredStates.ApplyStun(2f);
        SetCanRotate(true);
        SetCanMove(true);
    }
    private void CheckCharge()
    {
        if (isAttacking)
        {
            float x = chargeImage.size.x;

            if (isCharging)
            {
                // Casts three parallel rays at offsets of -0.1x, 0 and +0.1x of the strip width.
                // Each hit overwrites destination, so the rightmost ray that hits wins, and with
                // no hit destination keeps its old value.
                for (int i = 0; i < 3; i++)
                {
                    Vector3 pos = transform.position;
                    // Rays are cast from a fixed height of 1.
                    pos.y = 1;
                    float delta = -x * 0.1f + x * 0.1f * i;
                    RaycastHit hit;

                    if (Physics.Raycast(pos + rotationRoot.right * delta, rotationRoot.forward, out hit, 200, (int)collisionLayer))
                    {
                        destination = hit.point;
                    }
                }
                chargeImage.size = new Vector2(x, (destination - transform.position).magnitude);
                return;
            }

            if (hasCharged)
            {
                // While rooted, the body is held kinematic at zero velocity; otherwise the dash
                // velocity is reapplied every frame.
                rb.isKinematic = alteredStates.IsRooted;
                rb.velocity = alteredStates.IsRooted ? Vector3.zero : chargeVelocity;
                // The remaining distance shrinks at dash speed even while the enemy is rooted.
                chargeDistance -= Time.deltaTime * basicStats.speed * chargeSpeedIncrease;
                // The dash ends within 1 unit of the aimed point; for example, a wall 10 units
                // away at 12 units per second ends it after 0.75 seconds.
                if (chargeDistance <= 1)
                {
                    StartCoroutine(EndCharge());
                }

                chargeImage.size = new Vector2(x, chargeDistance);
            }

        }
    }

    protected override void ApplyContactDamageToPlayer()
    {
       
        // Contact during the dash deals chargeDamage, with the flag false; any other contact deals
        // contactDamage, with the flag true.
        if (hasCharged)
        {
            eventBus.Publish(new OnPlayerEnemyCollide(chargeDamage, false));
        }
        else
        {
            eventBus.Publish(new OnPlayerEnemyCollide(contactDamage,true));
        }
    }
    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("isCharging", isCharging);
        anim.SetBool("hasCharged", hasCharged);
    }
}
