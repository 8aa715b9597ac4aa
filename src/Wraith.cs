/*
 * Enemy that fires large spikes at its target; when any pooled projectile with the big-spike id is
 * destroyed, a radial burst of regular bullets spawns from that spot. It subscribes to the
 * projectile-destroy event in Awake and unsubscribes in OnDestroy. Elites also fire a second spike
 * and switch on a damaging aura sized from the elite data.
 */
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.AI;

public class Wraith : EnemyBehaviour
{
	private int explosionNumBullets;

	private float spikesRange;
	private float spikesDamage;

	private int spikeBigId;

	[Header("WRAITH")]
	[SerializeField] private GameObject spikeBigDS;
	[SerializeField] private DamageSource spikesAuraDS;

	protected override void Awake()
	{
		base.Awake();
		// Subscribed in Awake and removed in OnDestroy, so the handler lives exactly as long as
		// the object.
		eventBus.Subscribe<OnProjectileDestroy>(OnProjectileDestroy);
	}

	protected override void Start()
    {
		base.Start();

		// The big-spike pool is set up only when a regular damage source exists; otherwise
		// spikeBigId keeps its default.
		if(damageSource != null)
        {
			DamageSource bullet = Instantiate(spikeBigDS, entityRoot).GetComponent<DamageSource>();
			poolManager.AddDamageSource(bullet.gameObject, 2);
			spikeBigId = bullet.GetId();
		}

	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		eventBus.Unsubscribe<OnProjectileDestroy>(OnProjectileDestroy);
	}

	protected override void GetStatsDataNormal()
    {
		base.GetStatsDataNormal();

		explosionNumBullets = (int)enemyData.variables[0];
		// The aura is off for normal enemies; GetStatsDataElite switches it on.
		spikesAuraDS.gameObject.SetActive(false);
	}

	protected override void GetStatsDataElite()
	{
		base.GetStatsDataElite();

		// Elite data indices 1 and 2 set the aura's size and damage; index 0 is read in
		// GetStatsDataNormal.
		spikesRange = enemyData.variables[1];
		spikesDamage = enemyData.variables[2];

		spikesAuraDS.gameObject.SetActive(true);
		spikesAuraDS.SetSize(spikesRange);
		spikesAuraDS.SetDamage(spikesDamage);

		audioEntity.Play("bones");
	}

	public override void Shoot()
    {
        base.Shoot();
		// A normal enemy fires one spike straight at the target; an elite fires two, at -15 and
		// +15 degrees.
		ShootBigSpike(firePoint.position, isElite ? -15 : 0);
		if (isElite) ShootBigSpike(firePoint.position, 15);
		EndAttack();
	}
	private void ShootBigSpike(Vector3 shootPoint, float angle)
    {
		DamageSource bullet = RunManager.Instance.GetPoolManager().GetDamageSource(spikeBigId);

		if (bullet != null)
		{
			bullet.gameObject.SetActive(true);
			Vector3 v = Quaternion.AngleAxis(angle, Vector3.up) * (target - transform.position);
			((ProjectileBehaviour)bullet).Shoot(shootPoint, v, GetCurrentBulletSpeed(), GetCurrentDamage(), false);
		}
	}

	private void OnProjectileDestroy(OnProjectileDestroy eventData)
    {
		// The burst fires only while the wave still has active enemies.
		if(eventData.Projectile.GetId() == spikeBigId && WorldManager.Instance.GetWaveManager().GetActiveEnemies().Count > 0)
        {
			// Each bullet takes a random angle inside its own sector. With 6 bullets the sector is
			// 60 degrees, so bullet 2 falls in [120, 180) measured from the line toward the
			// target.
			float angle = 360 / explosionNumBullets;
			for (int i = 0; i < explosionNumBullets; i++)
			{
				DamageSource damageSource = poolManager.GetDamageSource(damageSourceId);
				if (damageSource != null && damageSource.GetDamageType() == DamageType.Projectile)
				{
					damageSource.gameObject.SetActive(true);
					Vector3 v = target - transform.position;
					v = Quaternion.AngleAxis(Random.Range(angle * i, angle * (i + 1)), Vector3.up) * v;

					ProjectileBehaviour bullet = (ProjectileBehaviour)damageSource;
					// The burst starts at the destroyed spike's position, not at the Wraith.
					bullet.Shoot(eventData.Projectile.GetPosition(), v, GetCurrentBulletSpeed(), GetCurrentDamage(), false);
				}
			}
		}
	}
}
