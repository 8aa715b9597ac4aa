/*
 * Gives each enemy damage source that touches one of the main weapon's deflector triggers a
 * currChance percent chance to be sent back as a player projectile. The deflector colliders are
 * gathered once in Start from every pooled instance of the player's main weapon. A reflected
 * projectile reverses direction, takes the player's bullet speed and deflect damage, and is
 * reported through SkillParry.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill31 : Skill
{
    private int initChance;
    private int chanceInc;

    private int currChance;

    private List<Collider> deflectors;

    private void Start()
    {
        #region Setup (DO NOT DELETE)
        initChance = (int)skillData.variables[0];
        chanceInc = (int)skillData.variables[1];

        // Only the instances the pool returns at this moment are collected; the list of triggers
        // is never rebuilt afterwards.
        List<DamageSource> columnDs = poolManager.GetAllDamageSources(player.GetMainWeaponId());

        deflectors = new List<Collider>();
        foreach (var ds in columnDs)
            deflectors.Add(ds.GetDeflectorTrigger());

        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
        #endregion
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        // Random.Range(0, 100) on ints returns 0 to 99. With currChance 25, a roll succeeds on 25
        // of the 100 values, and 100 or more always succeeds.
        if (eventData.DamageSource.GetSource() == Source.Enemy && Random.Range(0, 100) < currChance)
        {
            if (deflectors.Contains(eventData.DeflectorCollider))
            {
                ProjectileBehaviour proj = (ProjectileBehaviour)eventData.DamageSource;
                
                if (proj.IsDeflectable())
                {
                    proj.ChangeSource(Source.Player);

                    // The projectile is reversed along its current path at the player's current
                    // bullet speed and deflect damage.
                    proj.Shoot(proj.transform.position, -proj.GetDirection(), player.GetCurrentBulletSpeed(), player.GetCurrentDeflectDamage());
                    SkillParry(proj);
                }
            }
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // Example: initChance 20, chanceInc 5 and 3 pieces give 20 + 2 * 5 = 30 percent.
        currChance = initChance + (GetPieces().Count - 1) * chanceInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
