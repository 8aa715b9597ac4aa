/*
 * Enemy that fires a radial burst of randomly aimed projectiles when its landing animation calls
 * Shoot, then ends its attack with camera shake.
 */
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.AI;

public class Blob : EnemyBehaviour
{
	private int bulletAmount;
	private float bulletSpeedOffset;

	[SerializeField] private ParticleSystem landPS;

	protected override void GetStatsDataNormal()
	{
		base.GetStatsDataNormal();

		bulletAmount = (int)enemyData.variables[0];
		bulletSpeedOffset = enemyData.variables[1];
	}

	public override void Shoot()
    {
        base.Shoot();
		// Flipped once per volley; for elites it picks which half-circle of bullets can be
		// deflected.
		bool isDeflectable = Random.value < 0.5f;

		for (int i = 0; i < bulletAmount; i++)
		{
			DamageSource damageSource = poolManager.GetDamageSource(damageSourceId);
			if (damageSource != null && damageSource.GetDamageType() == DamageType.Projectile)
			{
				damageSource.gameObject.SetActive(true);
				ProjectileBehaviour bullet = (ProjectileBehaviour)damageSource;

				int angle = Random.Range(0, 360);
				Vector3 shootDirection = Quaternion.AngleAxis(angle, Vector3.up) * rotationRoot.forward;
				// Adds a uniform random jitter of up to bulletSpeedOffset either way, which
				// spreads the ring out over time.
				float bulletSpeed = GetCurrentBulletSpeed() + Random.Range(-bulletSpeedOffset, bulletSpeedOffset);

				bullet.Shoot(firePoint.position, shootDirection, bulletSpeed, GetCurrentDamage(), true);

				// Random.Range(0, 360) on ints gives 0 to 359, so the split is angle below 180
				// versus 180 and above.
				if (isElite) bullet.ChangeDeflectable(isDeflectable ? angle < 180 : angle >= 180);
			}
		}

		landPS.Play();
		RunManager.Instance.GetEffectManager().ShakeCamera(0.15f, 0.4f);
		EndAttack();
	}
}
