/*
 * A placed turret that, while active, fires on a timer at the nearest enemy in range, either with
 * pooled bullets or with a shotgun area blast, chosen by Init. In Awake it takes the active
 * player, cast to Gunslinger, reads that player's turret stats and creates its own bullet pool and
 * shotgun area under the player root. Each Init starts a placement and schedules the turret to
 * switch itself off after the active time. Damage is the player's current damage times the stats
 * multiplier.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

public class GunslingerTurret : MonoBehaviour
{
    [SerializeField] private Transform firePoint;
    [SerializeField] private GameObject gunslingerDS;
    [SerializeField] private GameObject shotgunDS;
    [SerializeField] private Transform rotationRoot;
    [SerializeField] private ParticleSystem gunShootPS;
    
    private IEventBus eventBus;

    private bool useShotgun;
    private int bulletId;
    private float rateTimer;
    
    private Vector3 targetDir;
    
    private AreaBehaviour shotgun;
    private Gunslinger gunslinger;
    private TurretStats stats;

    private void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();

        gunslinger = (Gunslinger)RunManager.Instance.GetActivePlayer();
        // Aims along +x until the first shot sets a real direction.
        targetDir = new Vector3(1f, 0f, 0f);
        stats = gunslinger.GetTurretStats();
        
        Transform playerTransform = RunManager.Instance.GetPlayerRoot();
        
        ProjectileBehaviour bullet = Instantiate(gunslingerDS, playerTransform).GetComponent<ProjectileBehaviour>();
        // Each turret has its own pool of ten bullets, whose id IsDamageSourceFromTurret checks.
        RunManager.Instance.GetPoolManager().AddDamageSource(bullet.gameObject, 10);
        bulletId = bullet.GetId();
        
        shotgun = Instantiate(shotgunDS, playerTransform).GetComponent<AreaBehaviour>();
        shotgun.gameObject.SetActive(false);
    }

    public void Init(bool newUseShotgun)
    {
        useShotgun = newUseShotgun;
        ResetShootCooldown();
        // Dropping any pending shutdown means a turret placed again gets the full active time
        // anew.
        CancelInvoke("DisableTurret");
        Invoke("DisableTurret", stats.activeTime);
    }

    private void Update()
    {
        List<EnemyBehaviour> closestEnemies = WorldManager.Instance.GetWaveManager().GetClosestEnemies(transform.position, stats.range);
        // The timer only runs while an enemy is in range; otherwise it is held full, so the first
        // shot comes a whole interval after an enemy enters range.
        if (closestEnemies.Count > 0)
        {
            rateTimer -= Time.deltaTime;
            if (rateTimer < 0f)
            {
                // The first entry in the returned list is taken as the target.
                Shoot(closestEnemies[0].transform.position);
                ResetShootCooldown();
            }
        }
        else
        {
            ResetShootCooldown();
        }
    }

    private void FixedUpdate()
    {
        RotateTurret();
    }

    private void RotateTurret()
    {
        Quaternion rot = Quaternion.LookRotation(targetDir);
        // Zeroing x and z keeps only the turn about the vertical axis; blending by 0.5 each
        // physics step halves the remaining gap.
        rot.x = 0f;
        rot.z = 0f;
        
        rotationRoot.rotation = Quaternion.Lerp(rotationRoot.rotation, rot, 0.5f);
    }
    
    public void DisableTurret()
    {
        gameObject.SetActive(false);
    }

    private void Shoot(Vector3 target)
    {
        targetDir = target - firePoint.position;
        if (!useShotgun)
        {
            DamageSource bullet = RunManager.Instance.GetPoolManager().GetDamageSource(bulletId);
            if (bullet != null)
            {
                bullet.gameObject.SetActive(true);
                ProjectileBehaviour projectile = (ProjectileBehaviour)bullet;
                projectile.Shoot(firePoint.position, targetDir, stats.bulletSpeed, gunslinger.GetCurrentDamage() * stats.damageMult);
                gunShootPS.Play();
            }
        }
        else
        {
            shotgun.gameObject.SetActive(true);
            shotgun.transform.position = firePoint.position;
            shotgun.transform.LookAt(new Vector3(target.x, firePoint.position.y, target.z));
            shotgun.SetDamage(gunslinger.GetCurrentDamage() * stats.damageMult);
        }
    }
    
    private void ResetShootCooldown()
    {
        // Shotgun mode fires half as often: a rate of 1.5 becomes 3.
        rateTimer = useShotgun ? stats.rate * 2f : stats.rate;
    }

    public bool IsDamageSourceFromTurret(int newId)
    {
        // Lets Gunslinger tell this turret's bullets and blasts apart from other damage sources.
        return newId == shotgun.GetId() || newId == bulletId;
    }
}
