/*
 * When waves start, gives the player a force field for currDuration seconds. Shortly before the
 * field ends, if it is still up, the code drops a deflective wave area at the player's position.
 * Enemy projectiles that touch that wave's deflector trigger become player projectiles, are shot
 * back the way they came and are reported through SkillParry. The single wave instance is created
 * in Start, only toggled active afterwards, and destroyed in OnDestroy.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill28 : Skill
{
    private float initDuration;
    private float waveSize;
    private float durationInc;

    /// <summary>
    /// Force field length in seconds: initDuration, plus durationInc for each piece beyond the
    /// first.
    /// </summary>
    private float currDuration;

    private AreaBehaviour wave;

    [SerializeField] private GameObject deflectiveWaveDS;

    private void Start()
    {
        #region Setup
        initDuration = skillData.variables[0];
        waveSize = skillData.variables[1];
        durationInc = skillData.variables[2];

        wave = Instantiate(deflectiveWaveDS, playerRoot).GetComponent<AreaBehaviour>();
        wave.SetSize(waveSize);
        // The wave stays hidden until ReleaseWave enables it.
        wave.gameObject.SetActive(false);

        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
        eventManager.Subscribe<OnWavesStarted>(OnWavesStarted);
        #endregion
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        DamageSource damageSource = eventData.DamageSource;
        // The damage type check guards the cast to ProjectileBehaviour below, and the source check
        // keeps player projectiles from being flipped back.
        if (eventData.DeflectorCollider == wave.GetDeflectorTrigger() && damageSource.GetDamageType() == DamageType.Projectile && damageSource.GetSource() == Source.Enemy)
        {
            ProjectileBehaviour projectile = (ProjectileBehaviour)damageSource;
            if (projectile.IsDeflectable())
            {
                projectile.ChangeSource(Source.Player);
                // The projectile reverses direction. Its speed and damage come from the player's
                // current stats, not from the projectile.
                projectile.Shoot(projectile.transform.position, -projectile.GetDirection(), player.GetCurrentBulletSpeed(), player.GetDeflectStats().damage);

                SkillParry(projectile);
            }
        }
    }

    private void OnWavesStarted(OnWavesStarted eventData)
    {
        player.GetAlteredStates().ApplyForceField(currDuration);
        StartCoroutine(ReleaseWave());
    }

    private IEnumerator ReleaseWave()
    {
        // The wait is 0.1 seconds shorter than the field, so the wave appears while the field
        // should still be up. For example, currDuration 5 waits 4.9 seconds.
        yield return new WaitForSeconds(currDuration - 0.1f);

        // If the force field is already gone by then, no wave is released.
        if (player.GetAlteredStates().HasForceField)
        {
            wave.gameObject.SetActive(true);
            wave.transform.position = player.GetPosition();
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // Example: initDuration 3, durationInc 1 and 3 pieces give 3 + 2 * 1 = 5 seconds.
        currDuration = initDuration + (GetPieces().Count - 1) * durationInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The wave lives outside this component's object, so it has to be destroyed explicitly
        // here.
        Destroy(wave.gameObject);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
        eventManager.Unsubscribe<OnWavesStarted>(OnWavesStarted);
    }
}
