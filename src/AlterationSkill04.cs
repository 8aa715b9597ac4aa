/*
 * Gives hits from skill-tagged damage sources a chance to release a circular wave on the struck
 * enemy. Start sets damage and size from skill data on one instance and registers it with the pool
 * for ten entries under explosionId. OnEnemyHit draws one from the pool on a successful roll.
 * Nothing fires until UpdateSkillStackValues has set currChance on a piece-placed event.
 */
using Dorradex.Managers;
using UnityEngine;

public class AlterationSkill04 : Skill
{
    [SerializeField]
    private GameObject circleWaveReleaseDS;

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

        GameObject ds = Instantiate(circleWaveReleaseDS, playerRoot);
        DamageSource explosionSource = ds.GetComponent<DamageSource>();
        explosionSource.SetDamage(damage);
        explosionSource.SetSize(size);
        poolManager.AddDamageSource(explosionSource.gameObject, 10);
        explosionId = explosionSource.GetId();

        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        if (GetMaxSkillCount() > 0 && IsDSFromSkill(eventData.DamageSource) && Random.Range(0, 100) < currChance)
        {
            DamageSource explosion = poolManager.GetDamageSource(explosionId);
            // An empty pool returns null, and this hit then releases no wave.
            if (explosion != null)
            {
                explosion.gameObject.SetActive(true);
                explosion.SetPosition(eventData.Enemy.GetPosition());
            }
        }
    }

    protected override void UpdateSkillStackValues()
    {
        currChance = initChance + (GetMaxSkillCount() - 1) * chanceInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
}
