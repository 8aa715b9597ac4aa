/*
 * Remembers every projectile the player parries. When one of those projectiles later hits an
 * enemy, it rolls a chance to drop a pooled lightning strike on that enemy. Start registers a pool
 * of three strikes and subscribes to parry and enemy-hit events. UpdateSkillStackValues sets the
 * whole-percent chance from the piece count.
 */
using System.Collections.Generic;

using Dorradex.Managers;

using UnityEngine;

public class NeutralSkill26 : Skill
{
    private float damage;
    private int initChance;
    private int chanceInc;

    private int currChance;

    private int lightningStrikeId;

    [SerializeField]
    private GameObject lightningStrikeDS;

    /// <summary>
    /// Parried projectiles waiting to hit an enemy; OnPlayerParry adds to it and OnEnemyHit checks
    /// it.
    /// </summary>
    private List<DamageSource> deflectedBullets;

    private void Start()
    {
        damage = skillData.variables[0];
        initChance = (int)skillData.variables[1];
        chanceInc = (int)skillData.variables[2];

        GameObject ds =
            Instantiate(lightningStrikeDS, playerRoot);

        DamageSource lightningStrike =
            ds.GetComponent<DamageSource>();
        lightningStrike.SetInitialSkillId(id);
        lightningStrike.SetDamage(damage);
        poolManager.AddDamageSource(ds,
                                    3,
                                    true);
        lightningStrikeId = lightningStrike.GetId();

        deflectedBullets = new();

        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    protected override void UpdateSkillStackValues()
    {
        currChance =
            initChance +
            ((GetPieces().Count - 1) * chanceInc);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // Random.Range(0, 100) yields 0 to 99, so a currChance of 30 succeeds on 30 of the 100
        // values.
        if (deflectedBullets.Contains(eventData.DamageSource) &&
            Random.Range(0, 100) < currChance)
        {
            DamageSource lightningStrike =
               poolManager.GetDamageSource(lightningStrikeId);
            // If the pool returns no strike, none appears, but the list is still cleared below.
            if (lightningStrike != null)
            {
                lightningStrike.gameObject.SetActive(true);
                lightningStrike.SetPosition(eventData.Enemy.GetPosition());
            }
            // The list is emptied only after a successful roll; after a miss, all remembered
            // projectiles stay in it.
            deflectedBullets.Clear();
        }
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        // Only projectile parries are recorded; other parried damage sources cannot call a strike.
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            deflectedBullets.Add(eventData.DamageSource);
        }
    }
}
