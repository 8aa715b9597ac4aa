/*
 * Drops bombs near the player at random intervals while the skill runs, and turns each destroyed
 * bomb into a ground explosion. Start registers two pools of maxBombs each, one of bomb
 * projectiles and one of explosion areas, and subscribes to parry and projectile-destroy events.
 * StartSkill launches the SpawnOrbs loop and StopSkill halts it. currOrbs rises on each spawn and
 * falls on each destroy event, and the loop spawns only while it is below maxBombs. Parrying a
 * bomb makes it a player damage source.
 */
using System.Collections;

using Dorradex.Managers;

using UnityEngine;

public class NeutralSkill17 : Skill
{
    private float damage;
    private float spawnRange;
    private float initExplosionRange;
    private float rate;
    private float rateOffset;
    private int maxBombs;
    private float explosionRangeInc;

    private float currExplosionRange;
    /// <summary>
    /// Bombs in play, shared between SpawnOrbs, which adds to it, and OnProjectileDestroy, which
    /// subtracts from it.
    /// </summary>
    private int currOrbs;

    private int projectileId;
    private int areaId;    

    [SerializeField]
    private GameObject bombDS;
    [SerializeField]
    private GameObject explosionDS;

    private void Start()
    {
        damage = skillData.variables[0];
        spawnRange = skillData.variables[1];
        initExplosionRange = skillData.variables[2];
        rate = skillData.variables[3];
        rateOffset = skillData.variables[4];
        maxBombs = (int)skillData.variables[5];
        explosionRangeInc = skillData.variables[6];

        GameObject ds =
            Instantiate(bombDS, playerRoot);

        DamageSource bomb =
           ds.GetComponent<DamageSource>();
        // The bomb prototype is given no damage here; the damage value goes to the explosion
        // prototype.
        bomb.SetInitialSkillId(id);
        poolManager.AddDamageSource(ds,
                                    maxBombs,
                                    false);
        projectileId = bomb.GetId();

        ds =
            Instantiate(explosionDS, playerRoot);

        DamageSource explosion =
            ds.GetComponent<DamageSource>();
        explosion.SetInitialSkillId(id);
        explosion.SetDamage(damage);
        poolManager.AddDamageSource(ds,
                                    maxBombs,
                                    false);
        areaId = explosion.GetId();

        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnProjectileDestroy>(OnProjectileDestroy);
    }

    protected override void StartSkill()
    {
        base.StartSkill();
        StartCoroutine(SpawnOrbs());
    }

    protected override void StopSkill()
    {
        base.StopSkill();
        // Ends the SpawnOrbs loop; currOrbs keeps its value, so bombs still out continue to count
        // against the cap.
        StopAllCoroutines();
    }

    #region Spawn orbs

    private IEnumerator SpawnOrbs()
    {
        while (true)
        {          
            // Each round waits a random time in rate ± rateOffset: rate 4 and rateOffset 1 give
            // between 3 and 5 seconds.
            yield return new WaitForSeconds(rate + Random.Range(-rateOffset, rateOffset));
            if (currOrbs < maxBombs)
            {
                // Picks a floor point within spawnRange of the player as the drop point.
                Vector3 spawnPoint =
                    WorldManager.Instance.GetFloorPoint(player.GetPosition(), spawnRange, false, true);
                spawnPoint.y = 2;

                ProjectileBehaviour projectile = 
                    (ProjectileBehaviour)poolManager.GetDamageSource(projectileId);
                projectile.gameObject.SetActive(true);
                projectile.SetPosition(spawnPoint);  // Y = 2

                currOrbs++;
            }          
        }
    }

    #endregion

    private void OnProjectileDestroy(OnProjectileDestroy eventData)
    {
        // Only bombs from this skill's pool set off an explosion; other destroyed projectiles are
        // ignored.
        if (eventData.Projectile.GetId() == projectileId)
        {
            AreaBehaviour area = (AreaBehaviour)poolManager.GetDamageSource(areaId);
            area.gameObject.SetActive(true);
            area.SetSize(currExplosionRange);

            var bombPos = eventData.Projectile.GetPosition();
            // The explosion goes on the ground under the bomb, whatever height the bomb was
            // destroyed at.
            bombPos.y = 0;
            area.SetPosition(bombPos);  // Y = 0

            currOrbs--;
        }
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (eventData.DamageSource.GetId() == projectileId)
        {
            eventData.DamageSource.ChangeSource(Source.Player);
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // Explosion radius grows per piece beyond the first: initExplosionRange 2,
        // explosionRangeInc 0.5 and four pieces give 2 + 3 × 0.5 = 3.5.
        currExplosionRange =
            initExplosionRange +
            ((GetPieces().Count - 1) * explosionRangeInc);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        StopAllCoroutines();

        eventManager.Unsubscribe<OnProjectileDestroy>(OnProjectileDestroy);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);       
    }
}
