/*
 * Periodically drops a lightning strike at a random floor point near the player, and turns a
 * parried strike into a laser fired from the player. Start reads eight tuning values from
 * skillData. It registers one pooled prototype for the strike and one for the laser, and keeps
 * their pool ids. StartSkill schedules SpawnLightning, which calls StartSkill again, so the spawns
 * run as a self-renewing timer that StopSkill and OnDestroy end with CancelInvoke. OnPlayerParry
 * matches the parried source against the strike's pool id before it swaps the strike for a laser.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill27 : Skill
{
    private float damageSec;
    private float size;
    private float lifeTime;
    private float spawnRange;
    private float minSpawnTime;
    private float maxSpawnTime;
    private float damageDefl;
    private float spawnTimeReduct;

    /// <summary>
    /// Seconds taken off both bounds of the spawn delay; it is zero while only one piece is held.
    /// </summary>
    private float currReduction;

    [SerializeField] private GameObject lightningDS;
    [SerializeField] private GameObject lightningLaserDS;

    /// <summary>
    /// Pool ids used to fetch instances and, for the strike, to recognise which parried source
    /// belongs to this skill.
    /// </summary>
    private int lightningId;
    private int deflectedLightningId;

    private void Start()
    {
        #region Setup
        damageSec = skillData.variables[0];
        size = skillData.variables[1];
        lifeTime = skillData.variables[2];
        spawnRange = skillData.variables[3];
        minSpawnTime = skillData.variables[4];
        maxSpawnTime = skillData.variables[5];
        damageDefl = skillData.variables[6];
        spawnTimeReduct = skillData.variables[7];

        // Each prototype is instantiated under playerRoot and configured before it is handed to
        // the pool. Its id is read only after registration.
        DamageSource lightning = Instantiate(lightningDS, playerRoot).GetComponent<DamageSource>();
        lightning.SetInitialSkillId(id);
        lightning.SetLifeTime(lifeTime);
        lightning.SetActiveTime(lifeTime);
        lightning.SetDamage(damageSec);
        lightning.SetSize(size);
        poolManager.AddDamageSource(lightning.gameObject, 3, true);
        lightningId = lightning.GetId();

        DamageSource lightningLaser = Instantiate(lightningLaserDS, playerRoot).GetComponent<DamageSource>();
        lightningLaser.SetDamage(damageDefl);
        poolManager.AddDamageSource(lightningLaser.gameObject, 3, true);
        deflectedLightningId = lightningLaser.GetId();

        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        #endregion
    }

    protected override void UpdateSkillStackValues()
    {
        // Example: with 3 pieces and spawnTimeReduct 0.5, currReduction is (3 - 1) * 0.5 = 1, so
        // every delay bound drops by one second.
        currReduction = (GetPieces().Count - 1) * spawnTimeReduct;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        CancelInvoke();
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void SpawnLightning()
    {
        // The pool holds three lightnings and, being expandable, grows when all are active; the
        // timer restarts below.
        DamageSource lightning = poolManager.GetDamageSource(lightningId);
        if (lightning != null)
        {
            lightning.gameObject.SetActive(true);
            // Y is forced to 0.2 whatever height the floor point has, which keeps the strike just
            // above the ground.
            Vector3 pos = WorldManager.Instance.GetFloorPoint(player.GetPosition(), spawnRange);
            pos.y = 0.2f;
            lightning.SetPosition(pos);
        }

        StartSkill();
    }

    protected override void StartSkill()
    {
        // The float overload of Random.Range picks between both bounds. For example, min 4, max 8
        // and reduction 1 give a delay from 3 to 7 seconds. Invoke fires only once, so the loop
        // goes on only because SpawnLightning calls this method again.
        Invoke(nameof(SpawnLightning), Random.Range(minSpawnTime - currReduction, maxSpawnTime - currReduction));
    }

    protected override void StopSkill()
    {
        CancelInvoke();
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        // Only parries of this skill's own strikes count; any other parried source is ignored.
        if (eventData.DamageSource.GetId() == lightningId)
        {
            // The parried strike is disabled before the laser appears, so the strike and the laser
            // are never both active for one parry.
            eventData.DamageSource.Disable();

            LaserBehaviour lightningLaser = (LaserBehaviour)poolManager.GetDamageSource(deflectedLightningId);
            if (lightningLaser != null)
            {
                lightningLaser.gameObject.SetActive(true);
                // The laser starts at the fire point and follows its forward direction; 20 is
                // passed as it stands.
                lightningLaser.ShootLaser(player.GetFirePoint().position, player.GetFirePoint().forward, 20);
            }
        }
    }
}
