/*
 * Each time the player's active ability is used, drops one pooled flying projectile on each of up
 * to currProjectiles nearby enemies. Start sets up the projectile damage source with this skill's
 * id and damage and pools three. UpdateSkillStackValues derives the count from held pieces.
 */
using Dorradex.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill46 : Skill
{
    private float range;
    private float damage;
    private int initProjectiles;
    private int projectilesInc;
    private int currProjectiles;
    private int projectileId;

    [SerializeField] private GameObject flyingProjectileDS;

    private void Start()
    {
        range = skillData.variables[0];
        damage = skillData.variables[1];
        initProjectiles = (int)skillData.variables[2];
        projectilesInc = (int)skillData.variables[3];

        DamageSource source = Instantiate(flyingProjectileDS, playerRoot).GetComponent<DamageSource>();
        source.SetInitialSkillId(id);
        source.SetDamage(damage);
        projectileId = poolManager.AddDamageSource(source.gameObject, 3);

        eventManager.Subscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
    }

    private void OnPlayerActiveUsed(OnPlayerActiveUsed eventData)
    {
        List<EnemyBehaviour> closeEnemies = FindCloseEnemies(player.GetPosition(), range);

        // The loop runs currProjectiles times but acts only while i indexes a found enemy, so 4
        // projectiles and 2 enemies spawn 2; a null from the pool skips that enemy.
        for (int i = 0; i < currProjectiles; ++i)
        {
            if (i < closeEnemies.Count)
            {
                DamageSource source = poolManager.GetDamageSource(projectileId);
                if (source != null)
                {
                    source.gameObject.SetActive(true);
                    // Placed at the enemy's particles root rather than at its base position.
                    source.SetPosition(closeEnemies[i].GetParticlesRoot().position);
                }
            }
        }
    }
    protected override void UpdateSkillStackValues()
    {
        currProjectiles = initProjectiles + (GetPieces().Count - 1) * projectilesInc;
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
    }
}
