/*
 * Each finished dash takes a wave from a pool of three and places it at the player's fire point,
 * sized by the stack count. Damage is set on the template before pooling. When all three waves are
 * busy the pool yields none and the dash makes no wave.
 */
using Dorradex.Managers;
using System;
using UnityEngine;


/// <summary>
/// Finishing a dash creates a wave that deals damage
///</summary>

public class NeutralSkill56 : Skill
{
    private float damage = 0f;
    private float initSize = 0f;
    private float sizeInc = 0f;
    private float currSize = 0f;

    [SerializeField]
    private GameObject dashWaveDS = null;

    private int areaId;
    void Start()
    {
        damage = skillData.variables[0];
        initSize = skillData.variables[1];
        sizeInc = skillData.variables[2];

        DamageSource waveObj = Instantiate(dashWaveDS, playerRoot).GetComponent<AreaBehaviour>();

        waveObj.SetInitialSkillId(id);
        waveObj.SetDamage(damage);

        areaId = poolManager.AddDamageSource(waveObj.gameObject, 3);

        eventManager.Subscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
    }

    private void OnPlayerDashFinished(OnPlayerDashFinished eventData)
    {
        DamageSource wave = poolManager.GetDamageSource(areaId);

        if(wave != null)
        {
            wave.gameObject.SetActive(true);
            // currSize stays 0 until UpdateSkillStackValues has run.
            wave.SetSize(currSize);
            wave.SetPosition(player.GetFirePoint().position);
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // With initSize 3, sizeInc 1 and two pieces, the size is 4.
        currSize = initSize + (GetPieces().Count - 1) * sizeInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
    }
}
