/*
 * Turns some skill parries into slowed bombs that burst into area explosions. Start fills two
 * pools: five bombs with a three-second life and five explosions. OnSkillParry rolls the stacked
 * chance and swaps the parried skill projectile for a bomb at half its speed. OnProjectileDestroy
 * recognises a dying bomb by its pool id, places an explosion on the ground under it, sizes it to
 * range, gives it the player's current deflect damage, then disables the bomb.
 */
using Dorradex.Managers;
using UnityEngine;

public class AlterationSkill02 : Skill
{
    [SerializeField]
    private GameObject bombDS;
    [SerializeField]
    private GameObject explosionDS;

    private float range;
    private int initChance;
    private int chanceInc;
    private int currChance;
    private int bombId;
    private int explosionId;

    private void Start()
    {
        range = skillData.variables[0];
        initChance = (int)skillData.variables[1];
        chanceInc = (int)skillData.variables[2];

        //Init bomb pool
        GameObject ds = Instantiate(bombDS, playerRoot);
        DamageSource bombSource = ds.GetComponent<DamageSource>();
        bombSource.SetLifeTime(3f);
        bombSource.SetActiveTime(3f);
        bombSource.SetInitialSource(Source.Player);
        poolManager.AddDamageSource(bombSource.gameObject, 5);
        // bombId is how OnProjectileDestroy tells bombs apart from every other destroyed
        // projectile.
        bombId = bombSource.GetId();

        //Init explosion source pool
        ds = Instantiate(explosionDS, playerRoot);
        DamageSource explSource = ds.GetComponent<DamageSource>();
        poolManager.AddDamageSource(explSource.gameObject, 5);
        explosionId = explSource.GetId();

        eventManager.Subscribe<OnSkillParry>(OnSkillParry);
        eventManager.Subscribe<OnProjectileDestroy>(OnProjectileDestroy);
    }

    private void OnProjectileDestroy(OnProjectileDestroy eventData)
    {
        if (eventData.Projectile.GetId() == bombId)
        {
            // The cast expects the explosion prefab's DamageSource to be an AreaBehaviour. When
            // the pool is empty the explosion is skipped, but the bomb is still disabled.
            AreaBehaviour explosion = (AreaBehaviour)poolManager.GetDamageSource(explosionId);
            if (explosion != null)
            {
                explosion.gameObject.SetActive(true);
                explosion.SetSize(range);
                explosion.SetDamage(player.GetCurrentDeflectDamage());
                Vector3 pos = eventData.Projectile.GetPosition();
                // Zeroing y keeps the explosion on the ground plane whatever height the bomb had.
                pos.y = 0;
                explosion.SetPosition(pos);
            }

            eventData.Projectile.Disable();
        }
    }

    private void OnSkillParry(OnSkillParry eventData)
    {
        if (GetMaxSkillCount() > 0 && IsDSFromSkill(eventData.DamageSource) && Random.Range(0, 100) < currChance)
        {
            ProjectileBehaviour parryProjectile = (ProjectileBehaviour)eventData.DamageSource;
            DamageSource ds = poolManager.GetDamageSource(bombId);

            if (ds != null)
            {
                ds.gameObject.SetActive(true);
                ProjectileBehaviour bomb = (ProjectileBehaviour)ds;
                bomb.gameObject.SetActive(true);
                // Example: a parried projectile at speed 20 becomes a bomb at speed 10, starting
                // from the same point and moving in the same direction.
                bomb.Shoot(parryProjectile.GetPosition(), parryProjectile.GetDirection(), parryProjectile.GetSpeed() * 0.5f, 0, true);

                // The parried projectile is disabled only when a bomb was available, so an empty
                // pool leaves the parry as it was.
                parryProjectile.Disable();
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
        StopAllCoroutines();

        eventManager.Unsubscribe<OnProjectileDestroy>(OnProjectileDestroy);
        eventManager.Unsubscribe<OnSkillParry>(OnSkillParry);
    }
}
