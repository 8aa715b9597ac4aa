/*
 * Fires one wave projectile after a set number of parries within one deflect. Start reads the
 * tuning values from skillData and registers a pooled wave damage source with four instances. Each
 * deflect resets the parry counter and the one-shot flag, and each parry increments the counter,
 * firing when it reaches the threshold exactly. UpdateSkillStackValues sets the wave's size from
 * how many pieces are held.
 */
using Dorradex.Managers;
using System;
using UnityEngine;

public class NeutralSkill41 : Skill
{
    private int bulletsToWave;
    private float waveDamage;
    private float waveSpeed;
    private float initSize;
    private float sizeInc;
    /// <summary>
    /// Set only in UpdateSkillStackValues and applied to the wave each time it is taken from the
    /// pool.
    /// </summary>
    private float currSize;
    private int waveId;
    private int counter;
    /// <summary>
    /// Set once a wave is fired, so no further wave launches until the next deflect clears it.
    /// </summary>
    private bool alreadyDeflected = false;
    [SerializeField] private GameObject waveDS;

    private void Start()
    {
        bulletsToWave = (int)skillData.variables[0];
        waveDamage = skillData.variables[1];
        waveSpeed = skillData.variables[2];
        initSize = skillData.variables[3];
        sizeInc = skillData.variables[4];
        ProjectileBehaviour source = Instantiate(waveDS, playerRoot).GetComponent<ProjectileBehaviour>();
        poolManager.AddDamageSource(source.gameObject, 4);
        waveId = source.GetId();

        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        counter = 0;
        alreadyDeflected= false;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        ++counter;
        // The test is equality, so with bulletsToWave of 3 only the third parry after a deflect
        // can fire; later parries pass the threshold and never match again.
        if (counter == bulletsToWave && !alreadyDeflected)
            ShootWave();
    }

    private void ShootWave()
    {
        ProjectileBehaviour waveBull = RunManager.Instance.GetPoolManager().GetDamageSource(waveId) as ProjectileBehaviour;
        if (waveBull != null)
        {
            waveBull.gameObject.SetActive(true);
            waveBull.SetSize(currSize);
            Vector3 dir = player.GetTarget() - player.GetFirePoint().position;
            // Zeroing y keeps the wave flat in the horizontal plane even when the target and fire
            // point differ in height.
            dir.y = 0;
            waveBull.Shoot(player.GetFirePoint().position, dir, waveSpeed, waveDamage, true);
            alreadyDeflected= true;
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // One piece gives initSize and each extra piece adds sizeInc, e.g. initSize 2, sizeInc 0.5
        // and three pieces give 3.
        currSize = initSize + (GetPieces().Count - 1) * sizeInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
