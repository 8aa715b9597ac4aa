/*
 * Parried projectiles can be made to bounce between enemies. A parry of a projectile that
 * EnemyProjDeflectedByPlayer reports turns on its enemy bouncing. When such a projectile later
 * hits an enemy, it is relaunched toward a nearby enemy while its bounce count stays within
 * currBounces. Otherwise it is destroyed unless it pierces. UpdateSkillStackValues recomputes the
 * bounce limit from the number of stacked pieces.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill02 : Skill
{
    private float range;
    private int initBounces;
    private int bouncesInc;
    private int currBounces;

    private void Start()
    {
        range = skillData.variables[0];
        initBounces = (int)skillData.variables[1];
        bouncesInc = (int)skillData.variables[2];
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            ProjectileBehaviour projCast  = (ProjectileBehaviour)eventData.DamageSource;

            if (projCast.EnemyProjDeflectedByPlayer)
            {
                projCast.ChangeBounceWithEnemies(true);
            }
        }
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            ProjectileBehaviour bullet = (ProjectileBehaviour)eventData.DamageSource;
            Vector3 enemyPosition = eventData.Enemy.GetPosition();
            // Enemies are searched around the enemy that was hit, not around the bullet.
            List<EnemyBehaviour> closeEnemies = FindCloseEnemies(enemyPosition, range);

            // The comparison uses <=, so with currBounces at 2 a bullet relaunches while
            // GetEnemyBounces returns 0, 1 or 2. All three conditions must hold; failing any one
            // falls through to the pierce check.
            if (bullet.IsBouncingWithEnemies() && bullet.GetEnemyBounces() <= currBounces && closeEnemies.Count > 0)
            {
                bullet.ChangeSkillId(id);
                // The bullet is retagged with this skill's id. It starts from its own position,
                // and its direction runs from the hit enemy to closeEnemies[0]. It takes the
                // player's current bullet speed and keeps the bullet's damage.
                bullet.Shoot(bullet.GetPosition(), closeEnemies[0].GetPosition() - enemyPosition, player.GetCurrentBulletSpeed(), bullet.GetDamage(), true);
            }
            else if (!bullet.IsPiercing())
            {
                bullet.Destroy();
            }
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // With initBounces 2, bouncesInc 1 and three pieces: 2 + (3 - 1) * 1 = 4. A single piece
        // gives initBounces.
        currBounces = initBounces + (GetPieces().Count - 1) * bouncesInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
}
