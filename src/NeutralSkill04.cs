/*
 * Parried projectiles are stored as charges, up to currCap. An orbiting particle system shows them
 * by setting its maxParticles to the charge count. On a dash, one pooled bullet is fired per
 * charge. Each bullet aims at a random nearby enemy, or, with no enemies in range, into its own
 * angular sector around the player. The charges and particles are then cleared, and charging is
 * blocked for 0.5 seconds until ActivateCharge runs. Start sets up the pool, the orbit effect and
 * the subscriptions.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill04 : Skill
{
    [SerializeField] private GameObject bulletExplosionFX;
    [SerializeField] private GameObject bulletOrbitFX;
    [SerializeField] private GameObject bulletDS;
    [SerializeField] private AudioEntity audioEntity;
    private int initCap;
    private float range;
    private float damage;
    private float capInc;
    private float currCap;
    private ParticleSystem ps;
    /// <summary>
    /// Number of stored charges. It is also written to the orbit effect's maxParticles each time it
    /// changes.
    /// </summary>
    private int currBullets;
    private int projectileId;
    private bool canCharge;

    private void Start()
    {
        initCap = (int)skillData.variables[0];
        range = skillData.variables[1];
        damage = skillData.variables[2];
        capInc = (int)skillData.variables[3];
        // The prefab copy is tagged with this skill's id and the Player source before
        // registration. projectileId is then read from it to fetch bullets from the pool.
        DamageSource damageSource = Instantiate(bulletDS, playerRoot).GetComponent<DamageSource>();
        damageSource.SetInitialSkillId(id);
        damageSource.SetInitialSource(Source.Player);
        // Pools ten bullets; the pool is expandable, so it grows when a dash launches more.
        poolManager.AddDamageSource(damageSource.gameObject, 10, true, -1);
        projectileId = damageSource.GetId();
        ps = Instantiate(bulletOrbitFX, player.gameObject.transform).GetComponent<ParticleSystem>();
        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        canCharge = true;
    }

    private void OnPlayerDash(OnPlayerDash eventData)
    {
        // A dash with no stored charges does nothing and does not block charging.
        if (currBullets > 0)
        {
            List<EnemyBehaviour> closeEnemies = FindCloseEnemies(player.GetPosition(), range);
            audioEntity.Play("bulletWave", player.GetPosition());

            for (int i = 0; i < currBullets; i++)
            {
                DamageSource bullet = poolManager.GetDamageSource(projectileId);

                // If the pool returns no bullet, that charge is skipped, but all charges are still
                // cleared below.
                if (bullet != null)
                {
                    bullet.gameObject.SetActive(true);
                    Vector3 direction = Vector3.zero;

                    if (closeEnemies.Count > 0)
                    {
                        // Each bullet picks its target independently, so several can hit the same
                        // enemy. The int overload of Random.Range excludes its upper bound, so the
                        // index stays valid.
                        direction = closeEnemies[Random.Range(0, closeEnemies.Count)].GetPosition() - player.GetPosition();
                    }
                    else
                    {
                        direction = player.GetRotationRoot().forward;
                        // This is integer division. Three bullets get sectors of 120 degrees:
                        // bullet 1 fires somewhere from 120 to 240 degrees off the player's
                        // facing. Seven bullets get 51 each, so the last sector ends at 357.
                        float angle = 360 / currBullets;
                        direction = Quaternion.AngleAxis(Random.Range(angle * i, angle * (i + 1)), Vector3.up) * direction;
                    }

                    ProjectileBehaviour projBehaviour = bullet.GetComponent<ProjectileBehaviour>();
                    projBehaviour.Shoot(player.GetParticlesRoot().position, direction, player.GetCurrentBulletSpeed(), damage, true);
                    SkillParry(projBehaviour);
                }
            }

            if (currBullets != 0) 
            {
                Vector3 vPos = player.GetPosition();
                vPos.y = 0.2f;
                // The explosion effect is placed under the player at a height of 0.2.
                Instantiate(bulletExplosionFX, vPos, Quaternion.identity);
            }

            canCharge = false;
            currBullets = 0;
            ParticleSystem.MainModule mainPs = ps.main;
            mainPs.maxParticles = currBullets;
            ps.Clear();
            // Until ActivateCharge runs, parries add no charges.
            Invoke(nameof(ActivateCharge), 0.5f);
        }
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (canCharge)
        {
            if (eventData.DamageSource.GetDamageType() == DamageType.Projectile)
            {
                // Parries at the cap are ignored. With initCap 3, capInc 2 and two pieces, the cap
                // is 5.
                if (currBullets < currCap)
                {
                    currBullets += 1;
                    ParticleSystem.MainModule mainPs = ps.main;
                    mainPs.maxParticles = currBullets;
                }
            }
        }      
    }

    /// <summary>
    /// Stopping the skill drops all charges and clears the orbit effect but leaves canCharge
    /// unchanged.
    /// </summary>
    protected override void StopSkill()
    {
        base.StopSkill();
        currBullets = 0;
        ParticleSystem.MainModule mainPs = ps.main;
        mainPs.maxParticles = currBullets;
        ps.Clear();
    }

    public void ActivateCharge()
    {
        canCharge = true;
    }

    protected override void UpdateSkillStackValues()
    {
        currCap = initCap + (GetPieces().Count - 1) * capInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Cancels a pending ActivateCharge call before unsubscribing.
        CancelInvoke();
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
    }
}
