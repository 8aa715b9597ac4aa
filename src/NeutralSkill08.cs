/*
 * On each dash, fires one pooled laser at each of the first currCap enemies within range. Each
 * laser starts one unit above the player and is exactly as long as the distance to its enemy.
 * currCap is recomputed from the stacked pieces.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill08 : Skill
{
    private float damage;
    private float range;
    private int initCap;
    private int capInc;
    private int currCap;
    private int laserId;

    [SerializeField] private GameObject laserDS;

    private void Start()
    {
        initCap = (int)skillData.variables[0];
        damage = skillData.variables[1];
        range = skillData.variables[2];
        capInc = (int)skillData.variables[3];
        DamageSource damageSource = Instantiate(laserDS, playerRoot).GetComponent<DamageSource>();
        damageSource.SetInitialSkillId(id);
        damageSource.SetDamage(damage);
        poolManager.AddDamageSource(damageSource.gameObject, 5, true, -1);
        laserId = damageSource.GetId();
        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
    }

    private void OnPlayerDash(OnPlayerDash eventData)
    {
        Vector3 playerPos = player.GetPosition();
        // Enemies are taken in the order FindCloseEnemies returns them. No sorting is done here.
        List<EnemyBehaviour> closeEnemies = FindCloseEnemies(playerPos, range);
        Vector3 direction;
        float distance;
        DamageSource damageSource;
        LaserBehaviour laser;

        // The loop stops at whichever limit comes first. A cap of 3 with five enemies fires 3
        // lasers, and with two enemies fires 2.
        for (int i = 0; i < currCap && i < closeEnemies.Count; i++)
        {
            EnemyBehaviour enemy = closeEnemies[i];
            direction = (enemy.GetPosition() - playerPos).normalized;
            // Direction and distance are measured from the player's position. Because the start is
            // raised by one unit, each laser ends one unit above its enemy's position.
            distance = Vector3.Distance(enemy.GetPosition(), playerPos);
            damageSource = poolManager.GetDamageSource(laserId);
            // There is no null check here; the pool is expandable, so it grows when all five
            // pooled lasers are busy.
            damageSource.gameObject.SetActive(true);
            laser = (LaserBehaviour)damageSource;
            laser.ShootLaser(playerPos + new Vector3(0, 1f, 0), direction, distance);
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // With initCap 2, capInc 1 and four pieces: 2 + 3 * 1 = 5.
        currCap = initCap + (GetPieces().Count - 1) * capInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
    }
}
