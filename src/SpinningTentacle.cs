/*
 * Hazard controlled from outside: Spawn shows it, SpawnBullets lays a line of static projectiles,
 * Spin and StopSpin drive its CurveRotation, and Hide removes it. In Start it registers a pool of
 * 5 of its own projectile type with the run's pool manager, and every later call works through
 * that pool id.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpinningTentacle : MonoBehaviour
{
	[SerializeField] private GameObject damageSource;
	[SerializeField] private Animator anim;
	[SerializeField] private CurveRotation rotationRoot;

	private int damageSourceId;

	private void Start()
    {
		// Only the template projectile is instantiated here, under rotationRoot; the pool is told
		// to keep 5 of its kind.
		DamageSource bullet = Instantiate(damageSource, rotationRoot.transform).GetComponent<DamageSource>();
		RunManager.Instance.GetPoolManager().AddDamageSource(bullet.gameObject, 5);
		damageSourceId = bullet.GetId();
	}

	public void Spawn()
    {
		gameObject.SetActive(true);
		anim.Play("Appear");
	}

	public void SpawnBullets(float lineNumBullets, float lineLength, float damage)
    {
		StartCoroutine(SpawnSpinBullets(lineNumBullets, lineLength, damage));
	}

	private IEnumerator SpawnSpinBullets(float lineNumBullets, float lineLength, float damage)
	{
		// Spawns one bullet every 1/lineNumBullets seconds, so a full line takes about one second;
		// with lineNumBullets at 0, no bullets are spawned.
		float bulletSpawnDuration = 1 / lineNumBullets;

		for (int i = 0; i < lineNumBullets; i++)
		{
			DamageSource damageSource = RunManager.Instance.GetPoolManager().GetDamageSource(damageSourceId);
			if (damageSource != null && damageSource.GetDamageType() == DamageType.Projectile)
			{
				damageSource.gameObject.SetActive(true);

				float linePointSeparation = lineLength / lineNumBullets;
				// Example: 10 bullets over a 20-unit line are placed 2 units apart, from 0 to 18
				// units ahead of the tentacle.
				Vector3 shootPoint = transform.position + transform.forward * linePointSeparation * i;
				shootPoint.y = 2;

				ProjectileBehaviour bullet = (ProjectileBehaviour)damageSource;
				// Speed 0, so each bullet stays where it is placed.
				bullet.Shoot(shootPoint, transform.forward, 0, damage, false);
				bullet.ChangeDeflectable(false);
			}
			yield return new WaitForSeconds(bulletSpawnDuration);
		}
	}

	public void Spin(float speed, float duration)
    {
		rotationRoot.SetDuration(duration);
		rotationRoot.SetSpeed(speed);
	}

	public void StopSpin()
    {
		// Disables every pooled projectile with this id, clearing the whole line, and halts the
		// rotation.
		RunManager.Instance.GetPoolManager().DisableDamageSource(damageSourceId);
		rotationRoot.SetSpeed(0);
	}

	public void Hide()
	{
		anim.Play("Hide");
		// Gives the Hide animation 2 seconds before the object is deactivated.
		Invoke(nameof(DisableEntity), 2);
	}

	private void DisableEntity()
	{
		gameObject.SetActive(false);
	}
}
