/*
 * An enemy death can leave an orb with a pooled laser, depending on chance and while fewer than
 * cap orbs exist. Every physics step, each laser is stretched from the first enemy found within
 * currRange of its orb to the orb, or reset when none is near. After duration seconds, RemoveOrb
 * deactivates the laser, drops the pair from laserOrbs and destroys the orb.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill09 : Skill
{
    /// <summary>
    /// Pairs a pooled laser with the orb it tracks. As a struct, it is found by Remove when all of
    /// its fields equal those of the copy held by RemoveOrb.
    /// </summary>
    private struct ChasingLaser
    {
        public LaserBehaviour laser;
        public Transform target;
    }

    private float damage;
    private float duration;
    private float initRange;
    /// <summary>
    /// Percent chance, compared against Random.Range(0, 100), which yields 0 to 99. A value of 25
    /// spawns on about a quarter of deaths, 0 never spawns, and 100 or more always spawns.
    /// </summary>
    private int chance;
    private int cap;
    private float rangeInc;
    private float currRange;
    private int laserId;
    /// <summary>
    /// Live orb and laser pairs. FixedUpdate reads the list, and OnEnemyDeath and RemoveOrb change
    /// it.
    /// </summary>
    List<ChasingLaser> laserOrbs;

    [SerializeField] private GameObject laserDS;
    [SerializeField] private GameObject orbPrefab;

    private void Start()
    {
        damage = skillData.variables[0];
        duration = skillData.variables[1];
        initRange = skillData.variables[2];
        chance = (int)skillData.variables[3];
        cap = (int)skillData.variables[4];
        rangeInc = skillData.variables[5];
        laserOrbs = new List<ChasingLaser>();
        DamageSource damageSource = Instantiate(laserDS, playerRoot).GetComponent<DamageSource>();
        damageSource.SetInitialSkillId(id);
        damageSource.SetDamage(damage);
        damageSource.SetLifeTime(duration);
        poolManager.AddDamageSource(damageSource.gameObject, 5, true, -1);
        laserId = damageSource.GetId();
        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void FixedUpdate()
    {
        for (int i = 0; i < laserOrbs.Count; i++)
        {
            List<EnemyBehaviour> closeEnemies = FindCloseEnemies(laserOrbs[i].target.position, currRange);

            if (closeEnemies.Count > 0)
            {
                // The laser runs from the enemy's particle root to the orb.
                laserOrbs[i].laser.SetPositions(closeEnemies[0].GetParticlesRoot().transform.position, laserOrbs[i].target.position);
            }
            else 
            {
                laserOrbs[i].laser.ResetPositions();
            }
        }
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // The cap counts orbs still alive, so the space frees up again when RemoveOrb runs.
        if (Random.Range(0, 100) < chance && laserOrbs.Count < cap) 
        {
            DamageSource damageSource = poolManager.GetDamageSource(laserId);

            if (damageSource != null)
            {
                damageSource.gameObject.SetActive(true);
                GameObject orb = Instantiate(orbPrefab);
                // The orb keeps the dead enemy's x and z at a fixed height of 0.4.
                orb.transform.position = new Vector3(eventData.Enemy.GetPosition().x, 0.4f, eventData.Enemy.GetPosition().z);

                ChasingLaser chasingLaser = new ChasingLaser()
                {
                    target = orb.transform,
                    laser = (LaserBehaviour)damageSource
                };

                laserOrbs.Add(chasingLaser);
                // The struct is copied into the coroutine, which later uses it to find and remove
                // the same entry.
                StartCoroutine(RemoveOrb(duration, chasingLaser));
            }
        }
    }

    private IEnumerator RemoveOrb(float duration, ChasingLaser laserOrb)
    {
        yield return new WaitForSeconds(duration);
        // The laser is returned by deactivating its GameObject before the orb it points at is
        // destroyed.
        laserOrb.laser.gameObject.SetActive(false);
        laserOrbs.Remove(laserOrb);
        Destroy(laserOrb.target.gameObject);
    }

    protected override void UpdateSkillStackValues()
    {
        // With initRange 4, rangeInc 1 and three pieces: 4 + 2 * 1 = 6.
        currRange = initRange + (GetPieces().Count - 1) * rangeInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }
}
