/*
 * Gives each enemy death a currChance percent chance to drop a pooled falling-bones area at that
 * enemy's position. Start configures one prototype with damage, size and life time, and pools
 * three of it under one id. The per-piece chance bonus is applied in UpdateSkillStackValues.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill39 : Skill
{
    private float damage;
    private float size;
    private float lifeTime;
    private int initChance;
    private int chanceInc;

    private int currChance;

    private int fallingBonesId;

    [SerializeField] private GameObject fallingBonesDS;

    private void Start()
    {
        #region Setup
        damage = skillData.variables[0];
        size = skillData.variables[1];
        lifeTime = skillData.variables[2];
        initChance = (int) skillData.variables[3];
        chanceInc = (int) skillData.variables[4];

        DamageSource fallingBones = Instantiate(fallingBonesDS, playerRoot).GetComponent<DamageSource>();
        fallingBones.SetInitialSkillId(id);
        fallingBones.SetDamage(damage);
        fallingBones.SetSize(size);
        fallingBones.SetLifeTime(lifeTime);
        poolManager.AddDamageSource(fallingBones.gameObject, 3, true);
        fallingBonesId = fallingBones.GetId();

        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        #endregion
    }

    protected override void UpdateSkillStackValues()
    {
        // Example: initChance 10, chanceInc 5 and 3 pieces give 20 percent.
        currChance = initChance + (GetPieces().Count - 1) * chanceInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        poolManager.GetDamageSource(fallingBonesId);
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // The int overload returns 0 to 99. With currChance 20, values 0 to 19 succeed, which is
        // 20 percent, and 100 or more always succeeds.
        if (Random.Range(0, 100) < currChance)
        {
            DamageSource fBones = poolManager.GetDamageSource(fallingBonesId);
            // The pool holds three and, being expandable, grows when none is free.
            if (fBones != null)
            {
                // The position is set before activation, so the area appears at the dead enemy's
                // spot rather than where it last was.
                fBones.SetPosition(eventData.Enemy.GetPosition());
                fBones.gameObject.SetActive(true);
            }
        }
    }
}
