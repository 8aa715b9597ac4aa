/*
 * Has a chance, on each enemy death, to open a slow zone at the player's fire point that slows
 * enemy bullets touching it. Start creates a single zone, sized and timed from skillData, and
 * keeps it inactive. A new zone opens only while the current one is inactive.
 * UpdateSkillStackValues sets the chance from held pieces.
 */
using Dorradex.Managers;
using System;
using UnityEngine;

public class NeutralSkill53 : Skill
{
    [SerializeField] private GameObject slowZoneDS;

    private float duration;
    private float size;
    private int initChance;
    private int bulletSpeedReduction;
    private int chanceInc;
    private int currChance;

    private AreaBehaviour area;

    private void Start()
    {
        duration = skillData.variables[0];
        size = skillData.variables[1];
        initChance = (int)skillData.variables[2];
        // Read as an int, so a fractional percentage in skillData is truncated.
        bulletSpeedReduction = (int)skillData.variables[3];
        chanceInc = (int)skillData.variables[4];

        area = Instantiate(slowZoneDS, playerRoot).GetComponent<AreaBehaviour>();
        area.SetSize(size);
        area.SetLifeTime(duration);
        area.SetActiveTime(duration);
        area.gameObject.SetActive(false);

        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // The activeSelf check means a death while the zone is open does nothing.
        if(UnityEngine.Random.Range(0, 100) < currChance && !area.gameObject.activeSelf)
        {
            area.gameObject.SetActive(true);
            area.SetPosition(player.GetFirePoint().position);
        }
    }

    protected virtual void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        if (eventData.DamageSource.GetSource() == Source.Enemy && area.GetDeflectorTrigger() == eventData.DeflectorCollider)
        {
            ProjectileBehaviour bullet = (eventData.DamageSource as ProjectileBehaviour);
            float speed = bullet.GetSpeed();
            // bulletSpeedReduction is a percent: 30 turns speed 10 into 10 - 10 * 30 * 0.01 = 7,
            // and each further event scales the speed by the same factor again.
            bullet.SetSpeed(speed - speed * bulletSpeedReduction * 0.01f);
        }
    }

    protected override void UpdateSkillStackValues()
    {
        currChance = initChance + (GetPieces().Count - 1) * chanceInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
