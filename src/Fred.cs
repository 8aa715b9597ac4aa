/*
 * Fires an evenly stepped fan of projectiles at the target when Shoot runs. The bullet count and
 * fan width come from enemyData.variables: slots 0 and 1 for normal enemies, 2 and 3 for elites.
 * For elites, one randomly chosen half of the fan is made deflectable.
 */
using Dorradex.Managers;
using UnityEngine;

public class Fred : EnemyBehaviour
{
	private int bulletAmount;
	private float shootAngle;

	protected override void GetStatsDataNormal()
	{
		base.GetStatsDataNormal();

		bulletAmount = (int)enemyData.variables[0];
		shootAngle = enemyData.variables[1];
	}

	protected override void GetStatsDataElite()
	{
		base.GetStatsDataElite();

		bulletAmount = (int)enemyData.variables[2];
		shootAngle = enemyData.variables[3];
	}

	public override void Shoot()
	{
		base.Shoot();

		bool deflectFromLeftSide = Random.value < 0.5f;

		// Angles run from -shootAngle/2 in steps of shootAngle/bulletAmount, e.g. 60 and 4 give
		// -30, -15, 0 and 15 degrees.
		float angleByBullet = shootAngle / bulletAmount;
		for (int i = 0; i < bulletAmount; ++i)
		{
			DamageSource ds = poolManager.GetDamageSource(damageSourceId);

			if (ds != null && ds.GetDamageType() == DamageType.Projectile)
			{
				ds.gameObject.SetActive(true);

				Vector3 direction = Quaternion.AngleAxis((shootAngle * -0.5f) + (angleByBullet * i), Vector3.up) * (target - transform.position);

				ProjectileBehaviour projectileDS = (ProjectileBehaviour) ds;
				projectileDS.Shoot(firePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), true);

				if (isElite)
				{
					projectileDS.ChangeDeflectable(deflectFromLeftSide == true ? i < bulletAmount * 0.5f : i >= bulletAmount * 0.5f);
				}
			}
		}

		EndAttack();
	}
}
