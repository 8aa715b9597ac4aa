/*
 * Keeps one damaging aura on the player that follows them and mirrors their active state. After
 * each deflect, one parry may grow it: counter rises up to comboCap, and size and audio volume
 * scale with counter. The reset timer restarts on each counted parry, and when it fires the aura
 * returns to base size and counter to zero. The number of stacked pieces sets the growth per step.
 */
using Dorradex.Managers;
using System;
using UnityEngine;


/// <summary>
/// Parrying grows a damaging aura around the player; it shrinks back after a while
///</summary>
public class NeutralSkill54 : Skill
{
    private float damage = 0f;
    private float size = 0f;
    private float initSizeInc = 0f;
    private float duration = 0f;
    private int comboCap = 0;
    private float sizeIncInc = 0f;
    private float currSizeInc = 0f;

    [SerializeField]
    private GameObject auraDS = null;

    private AreaBehaviour area = null;
    private AudioSource audioSource;
    private float maxVolume = 0.8f;

    private bool alreadyDeflected = false;
    private int counter = 0;

    private void Start()
    {
        damage = skillData.variables[0];
        size = skillData.variables[1];
        initSizeInc = skillData.variables[2];
        duration = skillData.variables[3];
        comboCap = (int)skillData.variables[4];
        sizeIncInc = skillData.variables[5];

        area = Instantiate(auraDS, playerRoot).GetComponent<AreaBehaviour>();
        area.SetInitialSkillId(id);
        area.SetSize(size);
        area.SetDamage(damage);
        area.gameObject.SetActive(true);

        audioSource = area.GetComponent<AudioSource>();
        // Volume starts at 0 because counter is 0; the cast keeps the division in floating point.
        audioSource.volume = (float)counter / comboCap * maxVolume;

        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void FixedUpdate()
    {
      
    }

    private void LateUpdate()
    {
        // Positioning in LateUpdate follows the player after their movement for the frame.
        if (area.gameObject.activeInHierarchy == true)
        {
            area.SetPosition(player.GetPosition());
        }
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        // A deflect re-arms the skill, so only the first parry after each deflect counts.
        alreadyDeflected = false;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (alreadyDeflected == false)
        {
            alreadyDeflected = true;

            if (counter < comboCap)
            {
                counter++;
                // With size 2, currSizeInc 10 and counter 3, the size is 2 + 2 × 10 × 3 × 0.01 =
                // 2.6.
                area.SetSize(size + size * currSizeInc * counter * 0.01f);
                audioSource.volume = counter / (float)comboCap * maxVolume;
            }

            // CancelInvoke without a name cancels every pending invoke on this component, so the
            // reset countdown starts over from the latest counted parry.
            CancelInvoke();
            Invoke("ResetAuraSize", duration);
        }
    }

    private void ResetAuraSize()
    {
        area.SetSize(size);  
        counter = 0;
        audioSource.volume = counter / (float)comboCap * maxVolume;
    }

    private void Update()
    {
        // The aura is shown or hidden to match the player every frame.
        bool playerState = player.gameObject.activeInHierarchy;

        if (area.gameObject.activeInHierarchy != playerState)
        {
            area.gameObject.SetActive(playerState);
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // One piece gives initSizeInc; each extra piece adds sizeIncInc, so 10 + 2 × 5 = 20 for
        // three pieces.
        currSizeInc = initSizeInc + (GetPieces().Count - 1) * sizeIncInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
