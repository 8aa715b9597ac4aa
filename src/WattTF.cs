/*
 * Runs an enemy that fires a ring of projectiles and, as an elite, a charged laser. AttackTrigger
 * picks the laser once laserTimer has dropped below zero; CheckCharge counts that timer down every
 * frame. Otherwise AttackTrigger uses the base attack. The laser is split across two methods:
 * LoadLaser shows the aiming strip and effects, waits laserLoadTime, then sets the shootLaser
 * animator trigger. ShootLaser, called from WattTFAnimationEvents, then fires the laser, rerolls
 * the cooldown and ends the attack. While the strip is visible, CheckCharge keeps it at the body's
 * yaw and as long as the clear path ahead.
 */
using System.Collections;
using UnityEngine;

public class WattTF : EnemyBehaviour
{
    [Header("WATT_TF")]
    [SerializeField]
    private SpriteRenderer chargeImage;
    [SerializeField]
    private GameObject wattInstantLaserDS;
    [SerializeField]
    private LayerMask collisionLayer;

    [SerializeField]
    private ParticleSystem loadLaserPS;

    /// <summary>
    /// Maximum laser reach, used both for the shot and for the strip's length when no obstacle is
    /// hit.
    /// </summary>
    private float laserDistance = 20f;

    private int numBullets;
    private float circleRadius;
    private float attackDuration;

    private float laserCdMin;
    private float laserCdMax;
    private float laserLoadTime;
    private float laserDamage;

    private float laserTimer;

    private LaserBehaviour laser;

    protected override void GetStatsDataNormal()
    {
        base.GetStatsDataNormal();
        // Indices 0 to 2 of enemyData.variables configure the ring attack, and the elite reads
        // indices 3 to 6.
        numBullets = (int)enemyData.variables[0];
        circleRadius = enemyData.variables[1];
        attackDuration = enemyData.variables[2];
    }
    protected override void GetStatsDataElite()
    {
        base.GetStatsDataElite();

        laserCdMin = enemyData.variables[3];
        laserCdMax = enemyData.variables[4];
        laserLoadTime = enemyData.variables[5];
        laserDamage = enemyData.variables[6];
        // The first cooldown is a random value between laserCdMin and laserCdMax, so the first
        // laser does not come at once.
        laserTimer = Random.Range(laserCdMin, laserCdMax);
    }
    protected override void Start()
    {
        base.Start();

        // One laser instance is created under entityRoot and reused for every shot; it stays
        // inactive until ShootLaser runs.
        laser = Instantiate(wattInstantLaserDS,entityRoot).GetComponent<LaserBehaviour>();
        laser.SetDamage(laserDamage);
        laser.gameObject.SetActive(false);
    }
    protected override void UpdateBehaviour()
    {
        base.UpdateBehaviour();
        CheckCharge();
    }
    protected override void AttackTrigger()
    {
        if (!basicStats.canAttack)
            return;


        // The timer only matters for elites; once it is negative, the next attack is the laser
        // instead of the ring.
        if (isElite && laserTimer < 0)
        {
            StartCoroutine(LoadLaser());
        }
        else
        {
            base.AttackTrigger();
        }
    }
    public override void Shoot()
    {
        base.Shoot();
        // Bullets are spread evenly around the full circle, rotated about world up from
        // firePoint.forward; for example, 8 bullets are 45 degrees apart.
        float angleBetweenBullets = 360f / numBullets;

        for (int i = 0; i < numBullets; i++)
        {
            // Rotate around the Y axis
            Vector3 directionToSpawn = Quaternion.AngleAxis(angleBetweenBullets * i, Vector3.up) * firePoint.forward;
            Vector3 destination = firePoint.position + directionToSpawn.normalized * circleRadius;
            DamageSource source = poolManager.GetDamageSource(damageSourceId);

            // If the pool has nothing left, this bullet is skipped, so the ring can have gaps.
            if (source == null)
                continue;

            source.gameObject.SetActive(true);
            ProjectileBehaviour projectile = source as ProjectileBehaviour;

            projectile.SetActiveTime(attackDuration);

            projectile.SetLifeTime(attackDuration);

            projectile.SetAdditionalMovementDuration(attackDuration);

            // The extra movement gets this enemy's position at firing time as its centre and
            // attackDuration as its length.
            projectile.SetAdditionalMovementCenter(transform.position);

            projectile.Shoot(firePoint.position, destination - firePoint.position, GetCurrentBulletSpeed(), GetCurrentDamage());

        }
        // Stuns the enemy itself for the same attackDuration that its bullets are given.
        alteredStates.ApplyStun(attackDuration);
        EndAttack();
    }
    private IEnumerator LoadLaser()
    {
        isAttacking = true;
        anim.Play("LoadLaser");
        
        loadLaserPS.Play();
        audioEntity.Play("loadLaser");
        chargeImage.enabled = true;
        // The strip starts at 35% opacity while loading and becomes fully opaque once loading
        // ends.
        chargeImage.color = new Color(chargeImage.color.r, chargeImage.color.g, chargeImage.color.b, 0.35f);
      
        yield return new WaitForSeconds(laserLoadTime);
       
        audioEntity.Stop("loadLaser");
        loadLaserPS.Stop();
        chargeImage.color = new Color(chargeImage.color.r, chargeImage.color.g, chargeImage.color.b, 1);
        // Rotation stays locked until ShootLaser, so the aim the strip shows is the aim that
        // fires.
        basicStats.canRotate = false;
        audioEntity.Play("shootLaser");
        // Firing waits for ShootLaser; this coroutine does not end the attack.
        anim.SetTrigger("shootLaser");
    }
    public void ShootLaser()
    {
        laser.gameObject.SetActive(true);
        laser.ShootLaser(firePoint.position, firePoint.forward, laserDistance);
        // The cooldown is rerolled only after a laser actually fires.
        laserTimer = Random.Range(laserCdMin, laserCdMax);
        chargeImage.enabled = false;
        basicStats.canRotate = true;
        EndAttack();
    }
    private void CheckCharge()
    {
        // Counts down every frame, even during attacks, so the value can fall well below zero
        // before an attack triggers.
        laserTimer -= Time.deltaTime;

        if (chargeImage.enabled)
        {
            Vector3 angles = chargeImage.transform.eulerAngles;
            angles.y = rotationRoot.transform.eulerAngles.y;
            chargeImage.transform.rotation = Quaternion.Euler(angles);

            RaycastHit hit;
            // Only the Obstacles layer shortens the strip; the mask bit is built from that layer's
            // index.
            if(Physics.Raycast(firePoint.position, firePoint.forward, out hit, laserDistance, 1 << LayerMask.NameToLayer("Obstacles")))
            {
                Debug.DrawLine(firePoint.position, hit.point, Color.red);
                Debug.DrawRay(firePoint.position, firePoint.forward, Color.green);
                // The strip's length becomes the distance to the hit; for example, a wall 6 units
                // away gives height 6 instead of laserDistance.
                chargeImage.size = new Vector2(chargeImage.size.x, Vector3.Distance(firePoint.position, hit.point));
            }
            else
            {
                chargeImage.size = new Vector2(chargeImage.size.x, laserDistance);
            }
        }
    }
}
