/*
 * Spawns a single deflecting wave at the player when the active ability is used and reflects enemy
 * projectiles that touch its deflector trigger. The wave is created once in Start and kept
 * inactive. On each use it is reactivated and moved rather than taken from a pool, and OnDestroy
 * destroys it along with the skill.
 */
using Dorradex.Managers;
using System;
using UnityEngine;

public class NeutralSkill47 : Skill
{
    [SerializeField] private GameObject deflectiveWaveDS;

    private float size;
    private AreaBehaviour wave;

    private void Start()
    {
        size = skillData.variables[0];

        wave = Instantiate(deflectiveWaveDS, playerRoot).GetComponent<AreaBehaviour>();
        wave.SetSize(size);
        wave.gameObject.SetActive(false);

        eventManager.Subscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Destroy(wave.gameObject);
        eventManager.Unsubscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    private void OnPlayerActiveUsed(OnPlayerActiveUsed eventData)
    {
        wave.gameObject.SetActive(true);
        wave.transform.position = player.GetPosition();
    }

    protected virtual void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        DamageSource source = eventData.DamageSource;
        // Matching the collider against this wave's trigger ignores every other deflector raising
        // the same event.
        if(eventData.DeflectorCollider == wave.GetDeflectorTrigger() && source.GetDamageType() == DamageType.Projectile && source.GetSource() == Source.Enemy)
        {
            ProjectileBehaviour proj = source as ProjectileBehaviour;
            if (proj.IsDeflectable())
            {
                proj.ChangeSource(Source.Player);
                // Sent back along the reversed direction with the player's current bullet speed
                // and deflect damage, after the source is switched to Player.
                proj.Shoot(proj.transform.position, -proj.GetDirection(), player.GetCurrentBulletSpeed(), player.GetDeflectStats().damage, true);
                SkillParry(proj);
            }
        }
    }
}
