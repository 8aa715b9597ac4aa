/*
 * Drives an enemy that alternates between a spread volley of projectiles and a charged tongue hook
 * that slows the player while attached. Each frame, UpdateBehaviour counts down the hook cooldown
 * and the attack timer; when an attack fires, it picks the hook if the cooldown has run out and
 * otherwise defers to the base attack. The hook runs through state shared in isConnected and
 * tongueComing: Charge activates the tongue, UpdateTongue extends, latches or retracts it,
 * CheckConnection breaks an overstretched link, and ResetTongue rerolls the cooldown.
 */
using UnityEngine;
using System.Collections;
using Dorradex.Managers;

public class BloodLeech : EnemyBehaviour
{
    private int bulletsAmount;
    private float bulletSpeedOffset;

    private float hookChargeTime;
    private float hookDistance;
    private float hookWidth;
    private float hookDelay;

    private float hookRateMin;
    private float hookRateMax;

    private int hookSlow;
    private float hookSpeed;
    private float hookDamage;

    private bool tongueComing;

    private Vector3 tongueHeadStartPos;
    private Vector3 tongueInitScale;

    private PlayerBehaviour player;
    private float chargeTimer;

    private bool isConnected;
    private int slowId;

    [Header("BLOOD LEECH")]
    [SerializeField] LayerMask collisionLayer;
    [SerializeField] SpriteRenderer chargeImage;
    [SerializeField] GameObject tongueGO, tongueHeadGO, tongueRoot;
    [SerializeField] AreaBehaviour tongueDS;

    protected override void Awake()
    {
        base.Awake();

        tongueHeadStartPos = tongueHeadGO.transform.localPosition;
        tongueInitScale = tongueGO.transform.localScale;

        player = RunManager.Instance.GetActivePlayer();
    }

    protected override void GetStatsDataNormal()
    {
        base.GetStatsDataNormal();

        // Normal stats read variables 0 to 9, and the tongue starts with zero damage. Elite stats
        // below override the volley size from index 10 and give the tongue damage from index 11.
        bulletsAmount = (int)enemyData.variables[0];
        bulletSpeedOffset = enemyData.variables[1];

        hookChargeTime = enemyData.variables[2];
        hookDistance = enemyData.variables[3];
        hookWidth = enemyData.variables[4];
        hookDelay = enemyData.variables[5];

        hookRateMin = enemyData.variables[6];
        hookRateMax = enemyData.variables[7];

        hookSlow = (int)enemyData.variables[8];
        hookSpeed = enemyData.variables[9];

        tongueHeadGO.transform.localScale = Vector3.one * hookWidth;
        tongueDS.SetDamage(0);
    }

    protected override void GetStatsDataElite()
    {
        base.GetStatsDataElite();

        bulletsAmount = (int)enemyData.variables[10];
        hookDamage = enemyData.variables[11];

        tongueDS.SetDamage(hookDamage);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Clears a slow that is still applied, so disabling the enemy mid-hook does not leave the
        // player slowed.
        if (isConnected)
        {
            player.GetAlteredStates().RemoveSlow(slowId);
            isConnected = false;
        }

        ResetTongue();
    }

    protected override void UpdateBehaviour()
    {
        chargeTimer -= Time.deltaTime;

        SpotTarget();

        if (!isAttacking)
        {
            // Because of the short-circuit, the attack timer only ticks down while a target is
            // spotted.
            if (targetSpotted && (attackTimer -= Time.deltaTime) < 0f)
            {
                AttackTrigger();
            }
            else
            {
                if (IsPathCompleted()) Move();
            }
        }

        // Facing is frozen while the tongue extends or retracts, so it travels in a straight line;
        // turning resumes once it is latched or when no tongue is out.
        if (!tongueRoot.activeInHierarchy || isConnected) Rotate();

        UpdateChargeIndicator();
        UpdateTongue();
        CheckConnection();
    }

    protected override void AttackTrigger()
    {
        if (!basicStats.canAttack)
            return;

        if (chargeTimer <= 0f)
        {
            ResetPath();
            StartCoroutine(Charge());
        }
        else
        {
            base.AttackTrigger();
        }
    }

    public override void Shoot()
    {
        base.Shoot();

        // Bullets share one aim direction but start up to one unit to either side along
        // firePoint.right, with speed varied by bulletSpeedOffset; for example, base speed 10 and
        // offset 2 give speeds between 8 and 12. Pooled sources that are not projectiles are
        // skipped.
        float spread = 1f;
        for(int i = 0; i < bulletsAmount; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);

            if (ds != null && ds.GetDamageType() == DamageType.Projectile)
            {
                ds.gameObject.SetActive(true);

                Vector3 baseDir = target - transform.position;
                Vector3 spreadPoint = Random.Range(-spread, spread) * firePoint.right;
                float bulletSpeed = GetCurrentBulletSpeed() + Random.Range(-bulletSpeedOffset, bulletSpeedOffset);

                ((ProjectileBehaviour)ds).Shoot(firePoint.position + spreadPoint, baseDir, bulletSpeed, GetCurrentDamage(), true);
            }
        }

        EndAttack();
    }

    IEnumerator Charge()
    {
        isAttacking = true;

        chargeImage.enabled = true;
        audioEntity.Play("chargeTongue");

        yield return new WaitForSeconds(hookChargeTime);

        tongueRoot.SetActive(true);

        chargeImage.enabled = false;
        audioEntity.Play("shootTongue");

        yield return new WaitForSeconds(hookDelay);
    }

    private void CheckConnection()
    {
        // Breaks the link once the target is farther than hookDistance, which removes the slow and
        // starts retraction.
        if(isConnected && Vector3.Distance(target, transform.position) > hookDistance)
        {
            player.GetAlteredStates().RemoveSlow(slowId);
            isConnected = false;
            tongueComing = true;
        }
    }

    private void UpdateTongue()
    {
        if (!tongueRoot.activeInHierarchy) return;

        float height = 0.7f;

        tongueRoot.transform.rotation = rotationRoot.rotation;

        // While latched, the tongue stretches to the player and aims 0.7 units above them;
        // tongueComing is preset so it retracts as soon as the link breaks.
        if (isConnected)
        {
            float playerDist = Vector3.Distance(transform.position, player.transform.position);

            tongueGO.transform.localScale = new Vector3(2f, 2f, playerDist - 0.5f);
            tongueRoot.transform.LookAt(player.transform.position + new Vector3(0f, height, 0f));
            tongueHeadGO.transform.localPosition = tongueRoot.transform.InverseTransformPoint(player.transform.position) + new Vector3(0f , height, 0f);

            tongueComing = true;
        }
        else
        {
            if (!tongueComing)
            {
                // Lerp covers the fraction Time.deltaTime * hookSpeed of the remaining gap each
                // frame, e.g. 0.02 * 5 = 0.1, so it never exactly reaches hookDistance; the
                // one-unit margin below ends the extension.
                tongueGO.transform.localScale = Vector3.Lerp(tongueGO.transform.localScale, new Vector3(hookWidth, hookWidth, hookDistance), Time.deltaTime * hookSpeed);
                tongueHeadGO.transform.localPosition = Vector3.Lerp(tongueHeadGO.transform.localPosition, new Vector3(tongueHeadGO.transform.localPosition.x, tongueHeadGO.transform.localPosition.y, hookDistance), Time.deltaTime * hookSpeed);

                // The cast reaches only as far as the tongue currently extends, minus half its
                // width, so detection grows with the tongue.
                if (Physics.SphereCast(transform.position, hookWidth, rotationRoot.forward, out RaycastHit hit, tongueGO.transform.localScale.z - hookWidth * 0.5f, collisionLayer))
                {                  
                    if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Player Combat") && Vector3.Distance(hit.collider.gameObject.transform.position, transform.position) > tongueGO.transform.localScale.z)
                    {
                        isConnected = true;
                        slowId = player.GetAlteredStates().ApplySlow(hookSlow);
                    }
                    else
                    {
                        tongueComing = true;
                    }
                }

                if (tongueGO.transform.localScale.z >= hookDistance - 1f)
                {
                    tongueComing = true;
                }
            }
            else
            {
                // Retraction uses a fixed rate of 8; once the length falls to 1 unit, the tongue
                // is reset and the attack ends.
                tongueGO.transform.localScale = Vector3.Lerp(tongueGO.transform.localScale, new Vector3(2f, 2f, 0f), Time.deltaTime * 8f);
                tongueHeadGO.transform.localPosition = Vector3.Lerp(tongueHeadGO.transform.localPosition, tongueHeadStartPos, Time.deltaTime * 8f);

                if (tongueGO.transform.localScale.z <= 1f)
                {
                    ResetTongue();
                    EndAttack();
                }
            }
        }
    }

    private void UpdateChargeIndicator()
    {
        if (chargeImage.enabled)
        {
            float dist = hookDistance;

            chargeImage.enabled = true;

            // The indicator spans the full hook range unless an obstacle along the facing is
            // closer, in which case it is cut to the hit distance.
            if (Physics.SphereCast(transform.position, hookWidth, rotationRoot.forward, out RaycastHit hit, hookDistance - hookWidth * 0.5f, 1 << LayerMask.NameToLayer("Obstacles")))
            {
                dist = Vector3.Magnitude(hit.point - transform.position);
            }

            chargeImage.size = new Vector2(chargeImage.size.x, dist);
        }
    }

    private void ResetTongue()
    {
        isAttacking = false;
        tongueComing = false;
        tongueRoot.SetActive(false);
        tongueGO.transform.localScale = tongueInitScale;
        tongueHeadGO.transform.localPosition = tongueHeadStartPos;
        // Each hook cycle ends by rolling the next cooldown between hookRateMin and hookRateMax.
        chargeTimer = Random.Range(hookRateMin, hookRateMax);
    }
}
