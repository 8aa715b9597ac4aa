/*
 * After enough parries within one deflect, releases a series of pulsating deflective waves at the
 * player's position and reflects enemy projectiles that touch any of them. Deflect events reset
 * the counter and the flag. OnPlayerParry starts the ReleaseWaves coroutine at most once per
 * deflect, and never while a previous series is running. The wave pool is sized to initPulsations,
 * and UpdateSkillStackValues sets how many pulses a series emits.
 */
using Dorradex.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill52 : Skill
{
    [SerializeField] private GameObject deflectiveWaveDS;

    private int initPulsations;
    private float size;
    private int bulletsToDeflect;
    private int pulsationsInc;
    private int currPulsations;

    private bool alreadyDeflected;

    private int counter;

    private int pulsatingWaveId;

    /// <summary>
    /// True while ReleaseWaves runs, so series never overlap.
    /// </summary>
    private bool pulsating;

    private void Start()
    {
        initPulsations = (int)skillData.variables[0];
        size = skillData.variables[1];
        bulletsToDeflect = (int)skillData.variables[2];
        pulsationsInc = (int)skillData.variables[3];

        AreaBehaviour wave = Instantiate(deflectiveWaveDS, playerRoot).GetComponent<AreaBehaviour>();
        wave.SetSize(size);
        pulsatingWaveId = poolManager.AddDamageSource(wave.gameObject, initPulsations);


        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }


    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        alreadyDeflected = false;
        counter = 0;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        ++counter;
        // With >=, any parry from the threshold on qualifies, but the flag limits it to one
        // trigger per deflect.
        if(!alreadyDeflected && counter >= bulletsToDeflect)
        {
            alreadyDeflected= true;
            // If a series is still running, the trigger is used up without starting a new series.
            if (!pulsating)
                StartCoroutine(ReleaseWaves());
        }
    }

    private IEnumerator ReleaseWaves()
    {
        pulsating = true;
        // Captured once, so every pulse of a series appears where the player stood when the series
        // began.
        Vector3 location = player.GetPosition();
        for(int i = 0; i < currPulsations; ++i)
        {
            DamageSource wave = poolManager.GetDamageSource(pulsatingWaveId);
            if (wave != null)
            {
                wave.gameObject.SetActive(true);
                wave.SetPosition(location);
            }
            // With 3 pulses the series lasts 2.1 seconds: pulses at 0, 0.7 and 1.4 s, then a final
            // wait before pulsating clears.
            yield return new WaitForSeconds(0.7f);
        }
        pulsating = false;
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        if (eventData.DamageSource.GetSource() == Source.Enemy)
        {
            // Rebuilt on each enemy collision from every instance in this skill's wave pool.
            List<Collider> existingSkillWaves = new List<Collider>();
            foreach(AreaBehaviour wave in poolManager.GetAllDamageSources(pulsatingWaveId))
            {
                existingSkillWaves.Add(wave.GetDeflectorTrigger());
            }
            if(existingSkillWaves.Contains(eventData.DeflectorCollider))
            {
                ProjectileBehaviour proj = eventData.DamageSource as ProjectileBehaviour;
                if (proj.IsDeflectable())
                {
                    proj.ChangeSource(Source.Player);
                    proj.Shoot(proj.transform.position, -proj.GetDirection(), player.GetCurrentBulletSpeed(), player.GetDeflectStats().damage, true);
                    SkillParry(proj);
                }
            }
        }
    }

    protected override void UpdateSkillStackValues()
    {
        currPulsations = initPulsations + (GetPieces().Count - 1) * pulsationsInc;
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
