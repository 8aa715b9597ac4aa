/*
 * Once per deflect, a parry while the active ability is charged has a chance to drop a pooled
 * flying projectile on a nearby enemy. Start sets up the projectile with this skill's id and
 * damage and pools three of them. Deflect events clear the one-shot flag, and
 * UpdateSkillStackValues sets the chance from held pieces.
 */
using Dorradex.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill49 : Skill
{
    [SerializeField] private GameObject flyingProjectileDS;

    private float range;
    private float damage;

    private int initChance;
    private int chanceInc;
    private int currChance;

    private int flyingProjectileId;

    private bool alreadyDeflected;

    private void Start()
    {
        range = skillData.variables[0];
        damage = skillData.variables[1];
        initChance = (int)skillData.variables[2];
        chanceInc = (int)skillData.variables[3];

        DamageSource source = Instantiate(flyingProjectileDS, playerRoot).GetComponent<DamageSource>();
        source.SetInitialSkillId(id);
        source.SetDamage(damage);
        flyingProjectileId = poolManager.AddDamageSource(source.gameObject, 3);

        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        alreadyDeflected= false;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        // All three must pass: the charge check, the one-shot flag, and a roll of 0..99 below
        // currChance.
        if(player.IsActiveCharged() && !alreadyDeflected && UnityEngine.Random.Range(0, 100) < currChance)
        {
            List<EnemyBehaviour> closeEnemies = FindCloseEnemies(player.GetPosition(), range);
            DamageSource source = poolManager.GetDamageSource(flyingProjectileId);
            // The flag is set only when a projectile is actually placed, so a parry with no enemy
            // in range or no pooled projectile leaves the next parry free to try again.
            if (source != null && closeEnemies.Count > 0)
            {
                alreadyDeflected = true;
                source.gameObject.SetActive(true);
                // Targets the first enemy that FindCloseEnemies returns.
                source.SetPosition(closeEnemies[0].GetParticlesRoot().position);
            }
        }
    }

    protected override void UpdateSkillStackValues()
    {
        currChance = initChance + (GetPieces().Count - 1) * chanceInc;
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
    }
}
