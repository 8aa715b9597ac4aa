/*
 * While this handicap exists, each parried projectile first fired by an enemy has its speed
 * multiplied by 1 - slowPercentage / 100, using the first challenge variable. With 30 percent a
 * projectile keeps 0.7 of its speed, and a second parry of the same projectile leaves 0.49.
 */
using UnityEngine;
using Dorradex.Managers;

public class SlowDeflectionsHandicap : RoomHandicap
{
    private float slowPercentage;

    protected override void Awake()
    {
        base.Awake();

        slowPercentage = challengeData[id].variables[0];

        eventBus.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            ProjectileBehaviour projectile = (ProjectileBehaviour)eventData.DamageSource;
            float slowFactor = 1 - slowPercentage / 100;
            if (projectile.GetInitialSource() == Source.Enemy)
            {
                projectile.SetSpeed(projectile.GetSpeed() * slowFactor);
            }
        }
    }
}
