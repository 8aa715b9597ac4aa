/*
 * Runs a shooter enemy. Its normal form fires one pixel bullet at its target. Its elite form fires
 * two spread bullets from the inherited pool and links them with a damaging laser that follows
 * them until either bullet is gone. Start builds the laser and pixel-bullet pools, and OnDisable
 * switches off every pooled laser.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Volt : EnemyBehaviour
{
    [Header("VOLT")]
    [SerializeField] private GameObject laserDS;
    [SerializeField] private GameObject pixelBulletDS;

    private float bulletDeviation;
    private float laserDamage;
    private int laserId;

    private int pixelBulletId;

    protected override void GetStatsDataNormal()
    {
        base.GetStatsDataNormal();

        bulletDeviation = enemyData.variables[0];
        laserDamage = enemyData.variables[1];

        timeAware = 0f;
    }

    protected override void Start()
    {
        base.Start();

        GameObject spawnedDS = Instantiate(laserDS, entityRoot);
        DamageSource ds = spawnedDS.GetComponent<DamageSource>();
        // The laser template gets a tick time of 1 and its damage from slot 1 before it goes into
        // the pool.
        ds.SetTickTime(1);
        ds.SetDamage(laserDamage);
        // The pool has room for two lasers. When both are in use, CreateLaser gets null and draws
        // no link.
        poolManager.AddDamageSource(ds.gameObject, 2); //ADD POOL
        laserId = ds.GetId();

        spawnedDS = Instantiate(pixelBulletDS, entityRoot);
        ds = spawnedDS.GetComponent<DamageSource>();
        poolManager.AddDamageSource(ds.gameObject, 3); //ADD POOL
        pixelBulletId = ds.GetId();
    }

    public override void Shoot()
    {
        base.Shoot();
        // Elite shots use two bullets from the inherited pool; normal shots use one pixel bullet.
        int numBullets = isElite ? 2 : 1;
        DamageSource prevDs = null;

        for (int i = 0; i < numBullets; i++)
        {
            DamageSource proj = poolManager.GetDamageSource(isElite ? damageSourceId : pixelBulletId);
            // Float Random.Range picks 0 to bulletDeviation. The first bullet turns one way and
            // the second the other, so a deviation of 10 could give +7 and -3 degrees.
            float deviation = Random.Range(0, bulletDeviation) * ((i % 2 == 0) ? 1 : -1);

            if (proj != null)
            {
                proj.gameObject.SetActive(true); //ACTIVATE
                // The aim is recomputed for each bullet, and only elite bullets are turned by the
                // deviation.
                Vector3 direction = target - transform.position;

                //Special bullet
                if (isElite)
                {
                    direction = Quaternion.AngleAxis(deviation, Vector3.up) * direction;
                }

                ProjectileBehaviour specialProj = (ProjectileBehaviour)proj;
                specialProj.Shoot(firePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), isElite);
                
                if (isElite)
                {
                    specialProj.ChangeDeflectable(false);
                    // Only the second bullet starts a laser, which links it to the first.
                    if (prevDs != null)
                    {
                        StartCoroutine(CreateLaser(prevDs.transform, specialProj.transform));
                    }
                }

                // prevDs only changes when a bullet was actually fetched, so a null pool result
                // leaves the earlier link target in place.
                prevDs = proj;
            }
        }

        EndAttack();
    }

    private IEnumerator CreateLaser(Transform start, Transform end)
    {
        LaserBehaviour laser = (LaserBehaviour)poolManager.GetDamageSource(laserId);

        if (laser != null)
        {
            laser.gameObject.SetActive(true); //ACTIVATE
            // Each frame the laser ends follow the two bullets. Once either bullet is deactivated,
            // the loop stops and the laser is disabled.
            while (start.gameObject.activeSelf && end.gameObject.activeSelf)
            {
                laser.SetPositions(start.position, end.position);
                yield return null;
            }

            laser.Disable();
        }        
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Every pooled laser is disabled so none stays on after this enemy is disabled.
        List<DamageSource> lasers = poolManager.GetAllDamageSources(laserId);

        foreach (DamageSource ds in lasers)
        {
            if (ds != null)
            {
                ds.Disable();
            }
        }
    }
}
