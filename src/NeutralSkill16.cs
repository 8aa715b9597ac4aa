/*
 * Adds up the damage dealt by the player's main weapon. Each time the total reaches a threshold,
 * it rolls a chance to set off a pooled explosion on the enemy that was hit. The chance grows with
 * the piece count through UpdateSkillStackValues.
 */
using Dorradex.Managers;

using UnityEngine;

public class NeutralSkill16 : Skill
{
    private float damage;
    private float range;
    private float damageToChance;
    private int initChance;
    private int chanceInc;

    private int currChance;

    private int areaId;

    /// <summary>
    /// Running total of main weapon damage since the last roll.
    /// </summary>
    private float damageCounter;

    [SerializeField]
    private GameObject explosionDS;

    private void Start()
    {
        damage = skillData.variables[0];
        range = skillData.variables[1];
        damageToChance = skillData.variables[2];
        initChance = (int)skillData.variables[3];
        chanceInc = (int)skillData.variables[4];

        GameObject ds =
            Instantiate(explosionDS, playerRoot);

        DamageSource explosion =
            ds.GetComponent<DamageSource>();
        explosion.SetInitialSkillId(id);
        explosion.SetDamage(damage);
        poolManager.AddDamageSource(ds,
                                    5,
                                    true);
        areaId = explosion.GetId();

        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // Only hits from the player's main weapon count; hits from skills and other sources leave
        // the total unchanged.
        if (eventData.DamageSource.GetId() == player.GetMainWeaponId())
        {
            damageCounter += eventData.DamageSource.GetDamage();
            // The counter resets after every roll, hit or miss, and any excess is dropped: with
            // damageToChance 100 and hits of 30, the fourth hit brings it to 120, rolls once and
            // goes back to 0.
            if (damageCounter >= damageToChance)
            {
                // currChance is a whole percent: a value of 20 passes for 20 of the possible
                // values 0 to 99.
                if (Random.Range(0, 100) < currChance)
                {
                    AreaBehaviour area = (AreaBehaviour)poolManager.GetDamageSource(areaId);

                    area.gameObject.SetActive(true);
                    area.SetSize(range);
                    area.SetPosition(eventData.Enemy.GetPosition());
                }
                damageCounter = 0;
            }
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // initChance 10, chanceInc 5 and three pieces give 10 + 2 × 5 = 20 percent.
        currChance =
            initChance +
            ((GetPieces().Count - 1) * chanceInc);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
}
