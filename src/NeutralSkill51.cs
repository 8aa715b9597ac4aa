/*
 * Releases one damage wave around the player on the first parry after each deflect. Start builds
 * the area damage source with this skill's id and damage and pools three. UpdateSkillStackValues
 * sets the wave size from held pieces, and that size is applied each time a wave is taken from the
 * pool.
 */
using Dorradex.Managers;
using System;
using UnityEngine;

public class NeutralSkill51 : Skill
{
    [SerializeField] private GameObject damageWaveDS;


    private float damage;
    private float initSize;
    private float sizeInc;
    private float currSize;

    private int areaId;

    private bool alreadyDeflected;

    private void Start()
    {
        damage = skillData.variables[0];
        initSize = skillData.variables[1];
        sizeInc = skillData.variables[2];

        DamageSource source = Instantiate(damageWaveDS, playerRoot).GetComponent<AreaBehaviour>();
        source.SetInitialSkillId(id);
        source.SetDamage(damage);
        areaId = poolManager.AddDamageSource(source.gameObject, 3);

        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        alreadyDeflected= false;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (!alreadyDeflected)
        {
            // Set before the pool lookup, so if no wave is available the parry still uses up this
            // deflect's wave.
            alreadyDeflected = true;
            DamageSource source = poolManager.GetDamageSource(areaId);
            if (source != null)
            {
                source.gameObject.SetActive(true);
                source.SetSize(currSize);
                // Raised one unit above the player's position.
                source.SetPosition(player.GetPosition() + Vector3.up);
            }
        }
    }

    protected override void UpdateSkillStackValues()
    {
        currSize = initSize + (GetPieces().Count - 1) * sizeInc;
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
