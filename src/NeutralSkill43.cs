/*
 * Marks enemies hit by the player's main weapon and makes deflected bullets bounce between marked
 * enemies. Each MarkedEnemy borrows a pooled particle system as its visible mark and hands it back
 * to the player root when freed. A parry turns on enemy bouncing for bullets deflected from
 * enemies. When such a bullet hits a marked enemy, that mark is consumed and the bullet is
 * redirected at a random remaining marked enemy while its bounce count stays within maxBounces.
 * Marks are also released when an enemy dies.
 */
using Dorradex.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Pairs an enemy with its mark particle system; the constructor attaches and plays the mark, and
/// FreeMark undoes that.
/// </summary>
public class MarkedEnemy
{
    public EnemyBehaviour enemy;
    public ParticleSystem mark;
    public MarkedEnemy(EnemyBehaviour markedEnemy, int markId)
    {
        enemy = markedEnemy;
        mark = RunManager.Instance.GetParticleManager().GetParticleSystem(markId);
        // Parenting to the enemy's particles root with zero local position keeps the mark on the
        // enemy as it moves.
        mark.transform.parent = enemy.GetParticlesRoot();
        mark.transform.localPosition = Vector3.zero;
        mark.Play();
    }

    public void FreeMark()
    {
        // Reparenting to the player root before stopping keeps the pooled system from being
        // destroyed along with the enemy.
        mark.transform.parent = RunManager.Instance.GetPlayerRoot();
        mark.Stop();
        mark.Clear();
    }
}



public class NeutralSkill43 : Skill
{
    private List<MarkedEnemy> markedEnemies;

    private int maxBounces;

    [SerializeField] private GameObject markPrefab;

    private int markPSId;

    private AudioEntity audioEntity;

    private void Start()
    {
        markedEnemies = new List<MarkedEnemy>();
        maxBounces = (int)skillData.variables[0];
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);

        // Ten pooled mark systems, parented under the player root.
        markPSId = RunManager.Instance.GetParticleManager().AddParticleSystem(markPrefab, 10, true, RunManager.Instance.GetPlayerRoot());
        audioEntity = GetComponent<AudioEntity>();
    }


    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            ProjectileBehaviour bullet = eventData.DamageSource as ProjectileBehaviour;
            if (bullet.EnemyProjDeflectedByPlayer)
                bullet.ChangeBounceWithEnemies(true);
        }
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // Read before any branch, so the projectile branch sees whether the enemy was marked
        // before this hit freed it.
        bool isMarkedEnemy = CheckIfListContainsEnemy(eventData.Enemy);
        if(eventData.DamageSource.GetId() == player.GetMainWeaponId())
        {
            if(!isMarkedEnemy)
            {
                MarkedEnemy markedEnemy = new MarkedEnemy(eventData.Enemy, markPSId);
                audioEntity.Play("mark", eventData.Enemy.GetPosition());
                markedEnemies.Add(markedEnemy);
            }
        }
        else if(eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            ProjectileBehaviour bullet = eventData.DamageSource as ProjectileBehaviour;
            if(isMarkedEnemy)
            {
                // The mark is removed first, so the enemy just hit cannot be picked as the next
                // bounce target.
                FreeEnemyIfInList(eventData.Enemy);
                // With maxBounces 2, bullets reporting 0, 1 or 2 enemy bounces are redirected, and
                // at 3 the bullet is destroyed unless piercing; Count > 0 guards the random pick
                // when the last mark was just consumed.
                if (bullet.IsBouncingWithEnemies() && bullet.GetEnemyBounces() <= maxBounces && markedEnemies.Count > 0)
                {
                    EnemyBehaviour target = markedEnemies[UnityEngine.Random.Range(0, markedEnemies.Count)].enemy;
                    // Retagging with this skill's id attributes the bullet's further hits to this
                    // skill.
                    bullet.ChangeSkillId(this.id);
                    bullet.Shoot(bullet.GetPosition(), (target.GetPosition() - bullet.GetPosition()).normalized, player.GetCurrentBulletSpeed(), bullet.GetDamage(), true);
                }
                else if(!bullet.IsPiercing())
                    bullet.Destroy();
            }
            else if(!bullet.IsPiercing())
                bullet.Destroy();
        }
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        FreeEnemyIfInList(eventData.Enemy);
    }

    private bool CheckIfListContainsEnemy(EnemyBehaviour targetEnemy)
    {
        foreach(MarkedEnemy enemy in markedEnemies)
        {
            if (enemy.enemy == targetEnemy)
                return true;
        }
        return false;
    }

    private void FreeEnemyIfInList(EnemyBehaviour targetEnemy)
    {
        foreach (MarkedEnemy enemy in markedEnemies)
        {
            if (enemy.enemy == targetEnemy)
            {
                enemy.FreeMark();
                // Removing inside the foreach works only because the loop breaks right after.
                markedEnemies.Remove(enemy);
                break;
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }
}
