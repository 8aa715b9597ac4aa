/*
 * Turns some skill parries into instant lasers. Start pools ten lasers that carry the configured
 * damage. On a successful stacked-chance roll, OnSkillParry fires one from the parried source's
 * position along its normalized direction for distance units, then disables the parried source.
 */
using Dorradex.Managers;
using UnityEngine;

public class AlterationSkill09 : Skill
{
    [SerializeField]
    private GameObject instantLaserDS;

    private float damage;
    private float distance;
    private int initChance;
    private int chanceInc;
    private int currChance;

    private int laserId;

    private void Start()
    {
        damage = skillData.variables[0];
        // distance is not set on the pooled laser; it is passed to each ShootLaser call instead.
        distance = skillData.variables[1];
        initChance = (int)skillData.variables[2];
        chanceInc = (int)skillData.variables[3];

        GameObject ds = Instantiate(instantLaserDS, playerRoot);
        DamageSource laserSource = ds.GetComponent<DamageSource>();
        laserSource.SetDamage(damage);
        poolManager.AddDamageSource(laserSource.gameObject, 10);
        laserId = laserSource.GetId();

        eventManager.Subscribe<OnSkillParry>(OnSkillParry);
    }

    private void OnSkillParry(OnSkillParry eventData)
    {
        if (GetMaxSkillCount() > 0 && IsDSFromSkill(eventData.DamageSource) && Random.Range(0, 100) < currChance)
        {
            DamageSource laser = poolManager.GetDamageSource(laserId);
            if (laser != null)
            {
                laser.gameObject.SetActive(true);
                ((LaserBehaviour)laser).ShootLaser(eventData.DamageSource.GetPosition(), eventData.DamageSource.GetDirection().normalized, distance);
                // The parried source is disabled only once a laser was drawn, so with an empty
                // pool it keeps flying.
                eventData.DamageSource.Disable();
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
        eventManager.Unsubscribe<OnSkillParry>(OnSkillParry);
    }
}
