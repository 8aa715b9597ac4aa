/*
 * Runs a shield-casting enemy. After its stats are read, a coroutine that never ends shields the
 * enemy at random intervals and, when elite, shields nearby allies too. Shoot fires several bullet
 * lines in parallel. Both behaviours read the same stat fields, which come from
 * enemyData.variables, so GetStatsDataNormal has to run before either one works with real values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class DefleKT : EnemyBehaviour
{
    [Header("DEFLEKT")]
    [SerializeField] private ParticleSystem selfShieldPS;
    [SerializeField] private ParticleSystem nearEnemiesShieldPS;

    private int numBullets;
    private float numLines;
    private int numShields;
    private float shieldsDistance;
    private float shieldDuration;
    private float shieldMinCd;
    private float shieldMaxCd;

    protected override void GetStatsDataNormal()
    {
        base.GetStatsDataNormal();

        // Slots 0 to 6 of enemyData.variables fill these fields in order. numLines is cast to int
        // first, so any fraction is dropped even though the field is a float.
        numBullets = (int)enemyData.variables[0];
        numLines = (int)enemyData.variables[1];
        numShields = (int)enemyData.variables[2];
        shieldsDistance = enemyData.variables[3];
        shieldDuration = enemyData.variables[4];
        shieldMinCd = enemyData.variables[5];
        shieldMaxCd = enemyData.variables[6];
        // The shield loop starts here rather than in Start, so its first cooldown already uses the
        // values read above.
        StartCoroutine(CreateShields());
    }

    public override void Shoot()
    {
        base.Shoot();
        // Each line is its own coroutine, so all lines fire at the same time. With numLines 3 and
        // numBullets 5, fifteen bullets leave in five bursts 0.15 seconds apart.
        for (int j = 0; j < numLines; j++)
        {
            StartCoroutine(ShootLine());
        }
    }

    private IEnumerator ShootLine()
    {
        // The aim is taken once per line, so later bullets in that line keep the first direction
        // even if the target moves.
        Vector3 direction = target - transform.position;
        // Integer Random.Range gives a whole-degree turn from -40 up to 39 around the vertical
        // axis, picked separately for each line.
        direction = Quaternion.AngleAxis(Random.Range(-40, 40), Vector3.up) * direction;
        for (int i = 0; i < numBullets; i++)
        {
            DamageSource ds = RunManager.Instance.GetPoolManager().GetDamageSource(damageSourceId);

            // An empty pool gives null. That bullet is skipped, but the wait below still runs, so
            // the line keeps its timing.
            if (ds != null)
            {
                ds.gameObject.SetActive(true); //ACTIVATE
                ProjectileBehaviour proj = (ProjectileBehaviour)ds;
                proj.Shoot(firePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage());
            }
            yield return new WaitForSeconds(0.15f);
        }

        EndAttack();
    }    

    private IEnumerator CreateShields()
    {
        while (true)
        {
            // Float Random.Range picks any wait between shieldMinCd and shieldMaxCd. With 4 and 8,
            // for example, the wait can be 5.3 seconds.
            float timeUntilNextShield = Random.Range(shieldMinCd, shieldMaxCd);

            yield return new WaitForSeconds(timeUntilNextShield);

            anim.Play("Shield", -1, 0f);
            audioEntity.Play("shield");

            selfShieldPS.Play();

            if (isElite)
            {
                nearEnemiesShieldPS.Play();
                List<EnemyBehaviour> closeEnemies = WorldManager.Instance.GetWaveManager().GetClosestEnemies(transform.position, shieldsDistance);
                // i walks the list while j counts only the enemies actually shielded. Skipping the
                // caster does not use up one of the numShields slots, and the loop also stops when
                // the list runs out.
                for (int i = 0, j = 0; j < numShields && i < closeEnemies.Count; i++)
                {
                    if (closeEnemies[i] != this)
                    {
                        closeEnemies[i].GetAlteredStates().ApplyShield(shieldDuration);
                        j++;
                    }
                }
            }
            // The caster shields itself on every cycle, elite or not.
            GetAlteredStates().ApplyShield(shieldDuration);
        }        
    }

}
