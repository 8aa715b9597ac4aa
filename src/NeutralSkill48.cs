/*
 * Deploys a protective dome at the player on each use of the active ability and destroys enemy
 * projectiles that touch it. The dome is instantiated once and its size is fixed in Start. Its
 * duration is recomputed from held pieces in UpdateSkillStackValues and passed to DeployShield on
 * each use.
 */
using Dorradex.Managers;
using System;
using UnityEngine;

public class NeutralSkill48 : Skill
{
    [SerializeField] private ShieldController protectiveDomePrefab;

    private float size;
    private float initDuration;
    private float durationInc;
    private float currDuration;

    private ShieldController dome;

    private void Start()
    {
        size = skillData.variables[0];
        initDuration= skillData.variables[1];
        durationInc = skillData.variables[2];

        dome = Instantiate(protectiveDomePrefab, playerRoot);

        eventManager.Subscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    private void OnPlayerActiveUsed(OnPlayerActiveUsed eventData)
    {
        dome.DeployShield(size, player.GetPosition(), currDuration);
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        // Only enemy projectiles hitting this dome's own collider are destroyed; source and type
        // are checked before the cast runs.
        if(eventData.DeflectorCollider == dome.GetCollider() && eventData.DamageSource.GetSource() == Source.Enemy && eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            (eventData.DamageSource as ProjectileBehaviour).Destroy();
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // For example, duration 3, increment 1 and two pieces give 4.
        currDuration = initDuration + (GetPieces().Count - 1) * durationInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);

    }
}
