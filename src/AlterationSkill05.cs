/*
 * Gives enemy deaths caused by skill-tagged damage sources a chance to set off an explosion where
 * the enemy stood. Start fixes the explosion's damage and size from skill data and registers it
 * with the pool for ten entries. OnEnemyDeath draws one from the pool when the stacked chance roll
 * succeeds.
 */
using Dorradex.Managers;
using UnityEngine;

public class AlterationSkill05 : Skill
{
    [SerializeField]
    private GameObject explosionDS;

    private int explosionId;
    private float damage;
    private float size;
    private int initChance;
    private int chanceInc;
    private int currChance;

    private void Start()
    {
        damage = skillData.variables[0];
        size = skillData.variables[1];
        initChance = (int)skillData.variables[2];
        chanceInc = (int)skillData.variables[3];

        GameObject ds = Instantiate(explosionDS, playerRoot);
        DamageSource explosionSource = ds.GetComponent<DamageSource>();
        explosionSource.SetDamage(damage);
        explosionSource.SetSize(size);
        poolManager.AddDamageSource(explosionSource.gameObject, 10);
        explosionId = explosionSource.GetId();

        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (GetMaxSkillCount() > 0 && IsDSFromSkill(eventData.DamageSource) && Random.Range(0, 100) < currChance)
        {
            DamageSource explosion = poolManager.GetDamageSource(explosionId);
            // A null from the pool means none is free, and the death passes without an explosion.
            if(explosion != null)
            {
                explosion.gameObject.SetActive(true);
                explosion.SetPosition(eventData.Enemy.GetPosition());
            }
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // Example: initChance 25 and chanceInc 10 with a max count of 2 give 35, so the roll
        // succeeds on 35 of its 100 values.
        currChance = initChance + (GetMaxSkillCount() - 1) * chanceInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }
}
