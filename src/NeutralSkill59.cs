/*
 * On each finished dash, spawns a pooled wave at the player's position, sized by stack count. The
 * skill also hears deflector collisions from every source. When an enemy projectile touches a
 * deflector trigger belonging to one of these waves and can be deflected, it becomes a player
 * projectile and is shot straight back at the player's bullet speed with deflect damage.
 */
using Dorradex.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// On dash, emit a wave that deflects enemy bullets in your 180 front
///</summary>
public class NeutralSkill59 : Skill
{
    private float initSize = 0f;
    private float sizeInc = 0f;
    private float currSize = 0f;

    [SerializeField]
    private GameObject deflectiveWaveDS = null;

    private int waveId = 0;

    private void Start()
    {
        initSize = skillData.variables[0];
        sizeInc = skillData.variables[1];

        DamageSource waveObj = Instantiate(deflectiveWaveDS, playerRoot).GetComponent<AreaBehaviour>();
        waveId = poolManager.AddDamageSource(waveObj.gameObject, 3);

        eventManager.Subscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    private void OnPlayerDashFinished(OnPlayerDashFinished eventData)
    {
        DamageSource wave = poolManager.GetDamageSource(waveId);

        if (wave != null)
        {
            wave.gameObject.SetActive(true);
            wave.SetSize(currSize);
            wave.SetPosition(player.GetPosition());
        }
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        if (eventData.DamageSource.GetSource() == Source.Enemy)
        {
            // The list is rebuilt from all pooled waves on each event, so hits on any other
            // deflector, such as the player's shield, are ignored.
            List<Collider> triggerList = new List<Collider>();

            foreach (DamageSource wave in poolManager.GetAllDamageSources(waveId))
            {
                triggerList.Add(wave.GetDeflectorTrigger());
            }

            if (triggerList.Contains(eventData.DeflectorCollider))
            {
                // The cast assumes enemy sources reaching this point are projectiles; any other
                // type makes it throw.
                ProjectileBehaviour currProjectile = (ProjectileBehaviour)eventData.DamageSource;

                if (currProjectile.IsDeflectable())
                {
                    // The source switches to Player first, so later collisions fail the Enemy
                    // check above and the same projectile is not turned again.
                    currProjectile.ChangeSource(Source.Player);
                    // The projectile is relaunched from where it is, along its reversed direction.
                    currProjectile.Shoot(currProjectile.transform.position, -currProjectile.GetDirection(), player.GetCurrentBulletSpeed(),
                    player.GetDeflectStats().damage, true);
                    SkillParry(currProjectile);
                }
            }
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // With initSize 4, sizeInc 2 and three pieces, the size is 8.
        currSize = initSize + (GetPieces().Count - 1) * sizeInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
