/*
 * Places a pooled bodyguard at the player on each dash. Enemy projectiles that reach any
 * bodyguard's deflector trigger are reversed. Start registers a pool of five bodyguards and
 * subscribes to dash and deflector events. UpdateSkillStackValues sets how long each bodyguard
 * lasts from the piece count, and OnDestroy drops both subscriptions.
 */
using System.Collections.Generic;

using Dorradex.Managers;

using UnityEngine;

public class NeutralSkill22 : Skill
{
    private float initDuration;
    private float durationInc;

    private float currDuration;

    /// <summary>
    /// Pool id used both to fetch a bodyguard on dash and to gather every bodyguard's trigger on
    /// collision.
    /// </summary>
    private int bodyguardId;

    [SerializeField]
    private GameObject bodyguardDS;

    private void Start()
    {
        initDuration = skillData.variables[0];
        durationInc = skillData.variables[1];

        GameObject ds =
            Instantiate(bodyguardDS, playerRoot);

        DamageSource bodyguard =
            ds.GetComponent<DamageSource>();
        bodyguard.SetInitialSkillId(id);
        poolManager.AddDamageSource(ds,
                                    5,
                                    true);
        bodyguardId = bodyguard.GetId();

        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    private void OnPlayerDash(OnPlayerDash eventData)
    {
        DamageSource bodyguard =
            poolManager.GetDamageSource(bodyguardId);
        // When the pool returns null, the dash places no bodyguard.
        if (bodyguard != null)
        {
            bodyguard.gameObject.SetActive(true);
            bodyguard.SetLifeTime(currDuration);
            bodyguard.SetPosition(player.GetPosition());
        }            
    }

    protected override void UpdateSkillStackValues()
    {
        // initDuration 2, durationInc 1 and two pieces give a 3 second lifetime; with one piece
        // only initDuration applies.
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

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        // Only enemy projectiles qualify; the damage type check comes before the cast to
        // ProjectileBehaviour below.
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile &&
            eventData.DamageSource.GetSource() == Source.Enemy)
        {
            List<Collider> deflectorTriggers = new();
            // Triggers from every pooled bodyguard are collected on each collision, so any one of
            // them can deflect.
            foreach (var bodyguard in poolManager.GetAllDamageSources(bodyguardId))
            {
                deflectorTriggers.Add(bodyguard.GetDeflectorTrigger());
            }

            if (deflectorTriggers.Contains(eventData.DeflectorCollider))
            {
                ProjectileBehaviour projectile =
                    (ProjectileBehaviour)eventData.DamageSource;
                if (projectile.IsDeflectable())
                {
                    projectile.ChangeSource(Source.Player);
                    
                    // Sends the projectile back the way it came, at the player's bullet speed and
                    // with deflect-stat damage, then reports it through SkillParry.
                    projectile.Shoot(projectile.transform.position,
                                     -projectile.GetDirection(),
                                     player.GetCurrentBulletSpeed(),
                                     player.GetDeflectStats().damage,
                                     true);
                    SkillParry(projectile);
                }
            }
        }
    }
}
