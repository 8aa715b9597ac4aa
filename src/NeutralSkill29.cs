/*
 * After enough parries without a deflect in between, electrocutes nearby enemies for currDuration
 * seconds. On every physics step in that phase, the code finds enemies within range of the player
 * and links up to cap of them. Each linked enemy gets a pooled laser drawn from the player's
 * particle root to that enemy. The parry counter resets on every deflect event. DisableElectrocute
 * ends the phase, and the next FixedUpdate then releases every linked enemy and its laser.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill29 : Skill
{
    private float damage;
    private float range;
    private int cap;

    private float initDuration;
    private int bulletsToDeflect;
    private float durationInc;

    private float currDuration;

    /// <summary>
    /// Parries seen since the last deflect event.
    /// </summary>
    private int counter;

    private bool electrocute;

    private int laserId;
    /// <summary>
    /// activeLasers and enemiesOnRange are parallel lists: the laser at index i belongs to the
    /// enemy at index i. Every add and every removal must therefore touch both lists at the same
    /// index.
    /// </summary>
    private List<LaserBehaviour> activeLasers;
    private List<EnemyBehaviour> enemiesOnRange;

    [SerializeField] private GameObject lightningLaserDS;

    [SerializeField] private GameObject lightningAuraFX;

    private void Start()
    {
        #region Setup
        damage = skillData.variables[0];
        range = skillData.variables[1];
        cap = (int)skillData.variables[2];

        initDuration = skillData.variables[3];
        bulletsToDeflect = (int)skillData.variables[4];
        durationInc = skillData.variables[5];

        activeLasers = new List<LaserBehaviour>();
        enemiesOnRange = new List<EnemyBehaviour>();

        DamageSource laser = Instantiate(lightningLaserDS, playerRoot).GetComponent<DamageSource>();
        laser.SetInitialSkillId(id);
        laser.SetDamage(damage);
        // The pool holds cap lasers, the same number of enemies that AddEnemiesInRange links at
        // once.
        poolManager.AddDamageSource(laser.gameObject, cap);
        laserId = laser.GetId();

        Instantiate(lightningAuraFX, player.GetParticlesRoot());

        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        #endregion
    }

    protected override void UpdateSkillStackValues()
    {
        currDuration = initDuration + (GetPieces().Count - 1) * durationInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void FixedUpdate()
    {
        // Outside the phase, passing null releases everything still linked; once the lists are
        // empty, this call does nothing.
        if (electrocute)
        {
            List<EnemyBehaviour> enemies = FindCloseEnemies(player.GetPosition(), range);

            RemoveEnemiesOutOfRange(enemies);
            AddEnemiesInRange(enemies);
            UpdateChasingLaserPositions();
        }
        else
            RemoveEnemiesOutOfRange(null);
    }

    private void RemoveEnemiesOutOfRange(List<EnemyBehaviour> targets)
    {
        // The loop walks backwards so that removing entry i does not shift entries it has yet to
        // visit.
        for (int i = enemiesOnRange.Count - 1; i >= 0; i--)
        {
            // A null list means no enemy is in range, so every entry is removed.
            if (targets == null || (targets != null && !targets.Contains(enemiesOnRange[i])))
            {
                enemiesOnRange.Remove(enemiesOnRange[i]);
                // The laser is disabled and dropped at the same index as its enemy, which keeps
                // the two lists paired.
                activeLasers[i].Disable();
                activeLasers.Remove(activeLasers[i]);
            }
        }
    }

    private void AddEnemiesInRange(List<EnemyBehaviour> targets)
    {
        for(int i = 0; i < targets.Count; i++)
        {
            // Adding stops at cap. For example, with cap 3 and five enemies found, only unlinked
            // enemies are added, in list order, until three are linked.
            if (enemiesOnRange.Count >= cap)
                break;

            if(!enemiesOnRange.Contains(targets[i]))
            {
                DamageSource laser = poolManager.GetDamageSource(laserId);
                // If no laser is available, the enemy is not recorded, and the next step tries
                // again.
                if (laser != null)
                {
                    laser.gameObject.SetActive(true);
                    activeLasers.Add((LaserBehaviour)laser);
                    enemiesOnRange.Add(targets[i]);
                }
            }
        }
    }

    private void UpdateChasingLaserPositions()
    {
        for(int i = 0; i < enemiesOnRange.Count; i++)
        {
            // The laser ends one unit above the enemy's position.
            activeLasers[i].SetPositions(player.GetParticlesRoot().transform.position, enemiesOnRange[i].transform.position + Vector3.up);
        }
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        counter++;

        // The counter rises on every parry, but only a projectile parry can trigger the phase.
        // With bulletsToDeflect 3, the third parry since a deflect starts it if it was a
        // projectile.
        if (counter >= bulletsToDeflect && eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            // Clearing the pending DisableElectrocute makes a new trigger restart the full
            // duration instead of ending at the older deadline. The counter is not reset here, so
            // each further projectile parry before a deflect restarts the timer again.
            CancelInvoke();

            electrocute = true;
            Invoke(nameof(DisableElectrocute), currDuration);
        }
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        counter = 0;
    }

    private void DisableElectrocute()
    {
        electrocute = false;
    }
}
