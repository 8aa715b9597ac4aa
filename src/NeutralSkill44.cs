/*
 * Has a chance to spawn a pooled circular wave at an enemy hit by a player-deflected projectile.
 * Start creates the wave damage source at the configured range and pools eight of them.
 * UpdateSkillStackValues sets the chance from the number of held pieces.
 */
using Dorradex.Managers;
using System;
using UnityEngine;


public class NeutralSkill44 : Skill
{
    [SerializeField] private GameObject circleWaveDS;

    private float range;
    private int initChance;
    private int chanceInc;
    private int currChance;
    private int waveId;


    private void Start()
    {
        range = skillData.variables[0];
        initChance = (int)skillData.variables[1];
        chanceInc = (int)skillData.variables[2];

        DamageSource source = Instantiate(circleWaveDS, playerRoot).GetComponent<DamageSource>();
        source.SetSize(range);
        poolManager.AddDamageSource(source.gameObject, 8);
        waveId = source.GetId();

        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // Range(0, 100) gives 0..99 and the test is strict, so currChance works as a percent: 25
        // passes on 25 of the 100 values. The damage type is checked before the cast runs.
        if(UnityEngine.Random.Range(0, 100) < currChance && eventData.DamageSource.GetDamageType() == DamageType.Projectile && (eventData.DamageSource as ProjectileBehaviour).EnemyProjDeflectedByPlayer)
        {
            DamageSource wave = RunManager.Instance.GetPoolManager().GetDamageSource(waveId);
            if (wave != null)
            {
                wave.gameObject.SetActive(true);
                Vector3 pos = eventData.Enemy.GetPosition();
                // The wave is placed at the enemy with its height pinned to 1.
                pos.y = 1;
                wave.SetPosition(pos);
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
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
}
