/*
 * Fires projectiles as streams, one bullet every 0.1 seconds along a fixed line, with the count
 * read from enemyData.variables slot 0. Each ShootSnake starts its own coroutine. For an elite,
 * the stream toward the target and two streams fired left and right from the body centre at
 * fire-point height all run at once.
 */
using Dorradex.Managers;
using System.Collections;
using UnityEngine;

public class Goreslug : EnemyBehaviour
{
	private int numBullets;

	protected override void GetStatsDataNormal()
	{
		base.GetStatsDataNormal();

		numBullets = (int)enemyData.variables[0];
	}

	public override void Shoot()
	{
		base.Shoot();

		ShootSnake(firePoint.position, target - transform.position);

		if (isElite == true)
		{
			Vector3 centerFirePoint = transform.position;
			centerFirePoint.y = firePoint.position.y;

			ShootSnake(centerFirePoint, -firePoint.right);
			ShootSnake(centerFirePoint, firePoint.right);
		}

		EndAttack();
	}

	private void ShootSnake(Vector3 shootPoint, Vector3 direction)
	{
		StartCoroutine(ShootLine(shootPoint, direction));
	}

	private IEnumerator ShootLine(Vector3 shootPoint, Vector3 direction)
	{
		for (int i = 0; i < numBullets; ++i)
		{
			DamageSource ds = RunManager.Instance.GetPoolManager().GetDamageSource(damageSourceId);

			if (ds != null)
			{
				ds.gameObject.SetActive(true);

				ProjectileBehaviour projectileDS = (ProjectileBehaviour) ds;
				projectileDS.Shoot(shootPoint, direction, GetCurrentBulletSpeed(), GetCurrentDamage());
			}

			// The pause between shots spaces the bullets out along the line.
			yield return new WaitForSeconds(0.1f);
		}

		EndAttack();
	}
}
