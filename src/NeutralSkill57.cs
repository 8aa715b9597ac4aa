/*
 * Counts parries since the last deflect and restores dash charges once per deflect when the count
 * reaches bulletsToDeflect. Each deflect resets both the count and the flag.
 */
using Dorradex.Managers;
using System;
using UnityEngine;



/// <summary>
/// Parry X bullets to restore charges 
///</summary>
public class NeutralSkill57 : Skill
{
    private int bulletsToDeflect = 0;
    private int chargesToRestore = 0;
    private bool alreadyDeflected = false;
    private int counter = 0;

    void Start()
    {
        bulletsToDeflect = (int)skillData.variables[0];
        chargesToRestore = (int)skillData.variables[1];

        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        alreadyDeflected = false;
        counter = 0;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        counter++;

        // With bulletsToDeflect 3, the third parry grants charges; later parries keep counting but
        // the flag blocks another grant until the next deflect.
        if(alreadyDeflected == false && counter >= bulletsToDeflect)
        {
            alreadyDeflected = true;
            player.IncreaseDashCharge(chargesToRestore);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
