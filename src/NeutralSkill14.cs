/*
 * Spawns a pooled blade above the player on each dash. While blades are out, enemy projectiles
 * touching any of them have a percentage chance to be sent back as player shots. Start reads the
 * tuning values, registers a pool of three blades and subscribes to dash and deflector events.
 * UpdateSkillStackValues sets the blade lifetime from the piece count, and OnDestroy drops both
 * subscriptions.
 */
using System.Collections.Generic;

using Dorradex.Managers;

using UnityEngine;

public class NeutralSkill14 : Skill
{
    private float initDuration;
    private float damage;
    private float range;
    private float deflectChance;
    private float durationInc;

    private float currDuration;

    /// <summary>
    /// Pool id of the blade prototype: used to fetch one blade per dash and to list every pooled
    /// blade when checking a deflection.
    /// </summary>
    private int bBladeId;

    [SerializeField]
    private GameObject bBladeDS;

    private void Start()
    {
        // Values are read by index, so skillData.variables needs at least five entries in this
        // order.
        initDuration = skillData.variables[0];
        damage = skillData.variables[1];
        range = skillData.variables[2];
        deflectChance = skillData.variables[3];
        durationInc = skillData.variables[4];

        GameObject ds =
            Instantiate(bBladeDS, playerRoot);

        DamageSource blade =
            ds.GetComponent<DamageSource>();
        blade.SetInitialSkillId(id);
        blade.SetInitialSource(Source.Player);
        blade.SetDamage(damage);
        blade.SetSize(range);
        poolManager.AddDamageSource(ds,
                                    3,
                                    true);

        bBladeId = blade.GetId();

        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    protected override void UpdateSkillStackValues()
    {
        // Lifetime grows by durationInc per piece beyond the first: initDuration 3, durationInc
        // 0.5 and three pieces give 3 + 2 × 0.5 = 4 seconds.
        currDuration =
            initDuration +
            ((GetPieces().Count - 1) * durationInc);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    private void OnPlayerDash(OnPlayerDash eventData)
    {
        DamageSource bBlade =
            poolManager.GetDamageSource(bBladeId);
        if (bBlade != null)
        {
            bBlade.gameObject.SetActive(true);
            bBlade.SetLifeTime(currDuration);
            bBlade.SetPosition(player.GetPosition() + new Vector3(0, 0.6f, 0));
        }           
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        if (eventData.DamageSource.GetSource() == Source.Enemy)
        {
            List<Collider> deflectorTriggers = new();
            // The trigger list is rebuilt from all pooled blades on every collision, so a hit on
            // any one blade counts.
            foreach (var blade in poolManager.GetAllDamageSources(bBladeId))
            {
                deflectorTriggers.Add(blade.GetDeflectorTrigger());
            }

            // The integer Random.Range returns 0 to 99, so a deflectChance of 25 passes for 25 of
            // the 100 possible values.
            if (deflectorTriggers.Contains(eventData.DeflectorCollider) &&
                Random.Range(0, 100) < deflectChance)
            {
                ProjectileBehaviour projectile =
                    (ProjectileBehaviour)eventData.DamageSource;
                if (projectile.IsDeflectable())
                {
                    projectile.ChangeSource(Source.Player);

                    // Sends the projectile back along its reversed heading from where it is now,
                    // using the player's bullet speed and deflect damage, then reports it through
                    // SkillParry.
                    projectile.Shoot(projectile.transform.position,
                                     -projectile.GetDirection(),
                                     player.GetCurrentBulletSpeed(),
                                     player.GetCurrentDeflectDamage(),
                                     true);
                    SkillParry(projectile);
                }
            }
        }
    }
}
