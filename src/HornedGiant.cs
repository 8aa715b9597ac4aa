/*
 * A boss that does not walk and whose attacks are driven by its Animator. DoRandomAttack only
 * plays a clip; animation events routed through HornedGiantAnimationEvents then call the public
 * methods here to spawn bullets, spikes and areas. Start registers pooled damage sources and
 * particle markers and keeps their ids for later lookups. UpdateBehaviour turns toward the target
 * while idle or while forceRotation is set, enters the second phase and counts down to the next
 * attack. Longer attacks run as coroutines that call EndAttack themselves.
 */
using UnityEngine;
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;

public class HornedGiant : Boss
{
	[Header("HORNED GIANT")]
	[SerializeField] private float roomInsideRadius;
	[SerializeField] private float roomOutsideRadius;
	[SerializeField] private SpikeBlockTrap spikeBlockRoot;
	[SerializeField] private SpikeBlockTrap spikeBlockRoot2;
	[SerializeField] private AreaBehaviour heavySmashDS;
	[SerializeField] private AreaBehaviour rotatingSpikesDS;
	[SerializeField] private CurveRotation rotatingSpikesRoot;
	[SerializeField] private GameObject dsMarkerFX;
	[SerializeField] private GameObject spikeRiseDS;
	[SerializeField] private GameObject bulletRingDS;
	[SerializeField] private GameObject shootingWallDS;
	[SerializeField] private GameObject shootingWallPrefab;
	[SerializeField] private ParticleSystem bigSmashMarkerPS;
	[SerializeField] private ParticleSystem shootPS;
	[SerializeField] private ParticleSystem leftHitMarkerPS;
	[SerializeField] private ParticleSystem rightHitMarkerPS;

	// HORNED GIANT
	private int smashBulletNum;
	private float smashMinBulletSpeed;
	private float smashMaxBulletSpeed;
	private float smashDamage;

	private float heavySmashHoldTime;
	private float heavySmashDamage;

	private int numSpikes;
	private float spikeDelay;
	private float spikeDuration;
	private float spikeDamage;
	private float spikeSize;

	private int waveNumDoor;
	private float waveAngle;
	private int waveBulletNum;
	private float waveBulletSpeed;

	private float rotatingSpikesDamage;
	private float rotatingSpikesSpeed;

	private int ringNumBullets;
	private int ringLoops;
	private float ringDuration;
	private float ringSpeed;
	private int ringNumDoors;
	private int ringDoorNumBullets;

	private float wallShootRate;
	private float wallRateInc;
	private int wallNumBullets;
	private int wallDoorNumBullets;
	private float wallBulletSpeed;

	/// <summary>
	/// Set by CheckRotation when the target leaves the sight cone and cleared by LookAtPlayer once
	/// within 10 degrees; also fed to the Animator.
	/// </summary>
	private bool rotating;
	/// <summary>
	/// Keeps the boss turning during an attack; set by spike rise and heavy smash, cleared by
	/// BlockPlayer and the heavy smash hold.
	/// </summary>
	private bool forceRotation;
	private int spikeRiseId;
	private int spikeRiseMarkId;

	private int shootingWallId;
	private ShootingWall shootingWall;

	private int bulletRingId;

	protected override void Awake()
	{
		base.Awake();

		basicStats.canMove = false;
	}

	protected override void GetStatsDataNormal()
	{
		base.GetStatsDataNormal();

		// Slots 0 to 27 are read in a fixed order grouped by attack, so inserting a value shifts
		// every later stat.
		smashBulletNum = (int)enemyData.variables[0];
		smashMinBulletSpeed = enemyData.variables[1];
		smashMaxBulletSpeed = enemyData.variables[2];
		smashDamage = enemyData.variables[3];

		heavySmashHoldTime = enemyData.variables[4];
		heavySmashDamage = enemyData.variables[5];

		numSpikes = (int)enemyData.variables[6];
		spikeDelay = enemyData.variables[7];
		spikeDuration = enemyData.variables[8];
		spikeDamage = enemyData.variables[9];
		spikeSize = enemyData.variables[10];

		waveNumDoor = (int)enemyData.variables[11];
		waveAngle = enemyData.variables[12];
		waveBulletNum = (int)enemyData.variables[13];
		waveBulletSpeed = enemyData.variables[14];

		rotatingSpikesDamage = enemyData.variables[15];
		rotatingSpikesSpeed = enemyData.variables[16];

		ringNumBullets = (int)enemyData.variables[17];
		ringLoops = (int)enemyData.variables[18];
		ringDuration = enemyData.variables[19];
		ringSpeed = enemyData.variables[20];
		ringNumDoors = (int)enemyData.variables[21];
		ringDoorNumBullets = (int)enemyData.variables[22];

		wallShootRate = enemyData.variables[23];
		wallRateInc = enemyData.variables[24];
		wallNumBullets = (int)enemyData.variables[25];
		wallDoorNumBullets = (int)enemyData.variables[26];
		wallBulletSpeed = enemyData.variables[27];
	}

	protected override void Start()
	{
		base.Start();

		// These values come from the stat fields, so the stats must already be loaded when this
		// runs.
		heavySmashDS.SetDamage(heavySmashDamage);
		rotatingSpikesDS.SetDamage(rotatingSpikesDamage);
		rotatingSpikesRoot.SetSpeed(rotatingSpikesSpeed);

		// Each prototype is configured before it is handed to the pool with a count; the id it
		// returns is the key for later GetDamageSource calls.
		DamageSource spikeDS = GameObject.Instantiate(spikeRiseDS, entityRoot).GetComponent<DamageSource>();
		spikeDS.SetDamage(spikeDamage);
		spikeDS.SetSize(spikeSize);
		RunManager.Instance.GetPoolManager().AddDamageSource(spikeDS.gameObject, numSpikes, true);
		spikeRiseId = spikeDS.GetId();

		spikeRiseMarkId = RunManager.Instance.GetParticleManager().AddParticleSystem(dsMarkerFX, numSpikes, true, entityRoot);

		DamageSource ringDS = GameObject.Instantiate(bulletRingDS, entityRoot).GetComponent<DamageSource>();
		// Ring bullets stay active for the whole ringDuration, which ShootRings also waits before
		// ending the attack.
		ringDS.SetActiveTime(ringDuration);
		ringDS.SetLifeTime(ringDuration);
		RunManager.Instance.GetPoolManager().AddDamageSource(ringDS.gameObject, ringNumBullets, true);
		bulletRingId = ringDS.GetId();

		shootingWall = GameObject.Instantiate(shootingWallPrefab, entityRoot).GetComponent<ShootingWall>();
		shootingWall.gameObject.SetActive(false);

		DamageSource wallDS = GameObject.Instantiate(shootingWallDS, entityRoot).GetComponent<DamageSource>();
		wallDS.SetActiveTime(0);
		wallDS.SetLifeTime(0);
		RunManager.Instance.GetPoolManager().AddDamageSource(wallDS.gameObject, 15, true);
		shootingWallId = wallDS.GetId();

		// HEAVY SMASH
		ParticleSystem.MainModule main = bigSmashMarkerPS.main;
		// The marker's particle lifetime equals the hold time, so the telegraph lasts as long as
		// HeavySmashHoldCoroutine waits before the smash.
		main.startLifetime = heavySmashHoldTime;
	}

	protected override void UpdateBehaviour()
	{
		SpotTarget();

		// Turning happens while idle, or mid-attack when the attack has set forceRotation.
		if (isAttacking == false || forceRotation)
		{
			CheckRotation();
			LookAtPlayer();
		}

		if (isAttacking == false)
		{
			float healthPercentage = basicStats.maxHealth * (secondPhasePercentage / 100);
			// Checked only between attacks; on the frame health reaches the threshold,
			// StartSecondPhase runs in place of the timer countdown.
			if (secondPhase == false && basicStats.currentHealth <= healthPercentage)
			{
				StartSecondPhase();
			}
			else
			{
				attackTimer -= Time.deltaTime;
				if (attackTimer <= 0 && targetSpotted == true)
				{
					DoRandomAttack();
				}
			}
		}
	}

	protected override void UpdateAnimatorValues()
	{
		anim.SetBool("rotating", rotating);

		anim.SetBool("isAttacking", isAttacking);
	}

	protected override void DoRandomAttack()
	{
		base.DoRandomAttack();

		if (availableAttacks.Count <= 0)
		{
			return;
		}

		// Each case only starts a clip; the attack itself happens when that clip's events call
		// back into this class.
		switch (availableAttacks[currAttack].attack)
		{
			case BossAttacks.hSpikeRise:
				if (secondPhase == false)
				{
					anim.Play("BlockPlayer");
				}
				else
				{
					anim.Play("BlockPlayer2");
				}
				forceRotation = true;
				break;

			case BossAttacks.hArmSmash:
				anim.Play("ArmSmash");
				break;

			case BossAttacks.hHeavySmash:
				anim.Play("StartHeavySmash");
				break;

			case BossAttacks.hRing:
				anim.Play("StartBulletRing");
				break;

			case BossAttacks.hShootingWall:
				anim.Play("CreateShootingWall");
				break;

			default:
				break;
		}
	}

	public override void KillAllMinions()
	{
		base.KillAllMinions();

		rotatingSpikesDS.gameObject.SetActive(false);

		if (shootingWall.gameObject.activeInHierarchy == true)
		{
			shootingWall.KillEnemy();
		}
	}

	// MOVEMENT
	private void CheckRotation()
	{
		// Builds the two sight-cone edges, each half the sight angle off forward, and flags a turn
		// when the target is more than the full sight angle from either edge and the boss may
		// rotate.
		if (rotating == false)
		{
			Vector3 direction = rotationRoot.forward * 100;
			Vector3 direction2 = rotationRoot.forward * 100;

			direction.y = target.y;
			direction2.y = target.y;

			direction = Quaternion.AngleAxis(sightStats.angle / 2, Vector3.up) * direction;
			direction2 = Quaternion.AngleAxis(-sightStats.angle / 2, Vector3.up) * direction2;

			if (Vector3.Angle(direction, target) > sightStats.angle || Vector3.Angle(direction2, target) > sightStats.angle)
			{
				if (basicStats.canRotate == true)
				{
					rotating = true;
				}
			}

			Debug.DrawLine(transform.position, direction, Color.green);
			Debug.DrawLine(transform.position, direction2, Color.green);
		}
	}

	private void LookAtPlayer()
	{
		// && binds tighter than ||, so forceRotation turns the boss even when basicStats.canRotate
		// is false.
		if (basicStats.canRotate == true && rotating == true || forceRotation == true)
		{
			Vector3 direction = target - rotationRoot.position;

			// Used as the Slerp fraction each frame, e.g. rotationSpeed 90 with a 0.02 s frame
			// gives about 0.031, covering roughly 3% of the remaining arc.
			float timeToReach360 = (rotationSpeed * Mathf.Deg2Rad) * Time.deltaTime;

			float currAngle = Vector3.Angle(rotationRoot.forward, direction);

			// Within 10 degrees turning stops and rotating is cleared, which lets CheckRotation
			// flag the next turn.
			if (currAngle <= 10)
			{
				rotating = false;
				return;
			}
			
			direction = Vector3.Slerp(rotationRoot.forward, direction, timeToReach360);
			rotationRoot.rotation = Quaternion.LookRotation(direction);
		}
	}

	// ABILITIES
	public void SpawnRotatingSpikes()
	{
		rotatingSpikesDS.gameObject.SetActive(true);
	}

	public void BlockPlayer()
	{
		// The spike ring is halted at once and hidden half a second later by
		// DisableRotatingSpikes, which Invoke finds by its name string.
		rotatingSpikesRoot.SetSpeed(0);

		Invoke("DisableRotatingSpikes", 0.5f);

		spikeBlockRoot.gameObject.SetActive(true);
		spikeBlockRoot2.gameObject.SetActive(true);
		audioEntity.Play("spikeBlock", spikeBlockRoot.transform.position);
		audioEntity.Play("spikeBlock", spikeBlockRoot2.transform.position);

		Vector3 direction = Quaternion.AngleAxis(45, Vector3.up) * rotationRoot.forward;
		spikeBlockRoot.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);

		direction = Quaternion.AngleAxis(-45, Vector3.up) * rotationRoot.forward;
		spikeBlockRoot2.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);

		forceRotation = false;
	}

	public void SpikeRise()
	{
		StartCoroutine(SpawnSpikes());
	}

	IEnumerator SpawnSpikes()
	{
		// Spikes are spread evenly over spikeDuration, e.g. 3 s and 6 spikes give one every 0.5 s.
		float timeBetweenSpikes = spikeDuration / numSpikes;

		audioEntity.Play("spikeStorm");
		for (int i = 0; i < numSpikes; ++i)
		{
			Vector3 playerPoint = WorldManager.Instance.GetFloorPoint(RunManager.Instance.GetActivePlayer().GetPosition(), 3, false, false);
			playerPoint.y = 0.1f;
			// Each mark runs as its own coroutine, so each spike's telegraph delay overlaps the
			// waits of this loop.
			StartCoroutine(SpawnSpikeRiseMark(playerPoint));

			yield return new WaitForSeconds(timeBetweenSpikes);
		}

		// EndAttack runs as soon as the last spike is queued, while its telegraph and the
		// one-second DisableSpikes delay are still pending.
		spikeBlockRoot.ForceHide();
		spikeBlockRoot2.ForceHide();

		Invoke("DisableSpikes", 1.0f);
		EndAttack();
	}

	void DisableRotatingSpikes()
	{
		rotatingSpikesDS.gameObject.SetActive(false);
	}

	void DisableSpikes()
	{
		spikeBlockRoot.gameObject.SetActive(false);
		spikeBlockRoot2.gameObject.SetActive(false);

		rotatingSpikesRoot.SetSpeed(rotatingSpikesSpeed);
		// The rotating spikes resume from the second spike block's rotation and reappear only in
		// the second phase.
		rotatingSpikesRoot.transform.rotation = spikeBlockRoot2.transform.rotation;
		if (secondPhase)
		{
			rotatingSpikesDS.gameObject.SetActive(true);
		}
	}

	private IEnumerator SpawnSpikeRiseMark(Vector3 position)
	{
		ParticleSystem telegraph = RunManager.Instance.GetParticleManager().GetParticleSystem(spikeRiseMarkId);
		telegraph.transform.position = position;
		telegraph.transform.localScale = Vector3.one * spikeSize;
		telegraph.Play();

		yield return new WaitForSeconds(spikeDelay);

		telegraph.Stop();

		audioEntity.Play("spikeRise", position);

		DamageSource spikeDS = RunManager.Instance.GetPoolManager().GetDamageSource(spikeRiseId);
		if (spikeDS != null)
		{
			spikeDS.gameObject.SetActive(true);
			spikeDS.SetPosition(position);
		}
	}

	public void BulletWave()
	{
		float minAngle = waveAngle * -0.5f;
		float bulletAngleOffset = waveAngle / waveBulletNum;

		// Random.Range with ints excludes its upper bound, so the door starts at 0 to
		// waveBulletNum - waveNumDoor - 1.
		int waveDoorNumMax = Random.Range(0, waveBulletNum - waveNumDoor);

		for (int i = 0; i < waveBulletNum; ++i)
		{
			DamageSource ds = poolManager.GetDamageSource(damageSourceId);

			if (ds != null)
			{
				ds.gameObject.SetActive(true);

				ProjectileBehaviour projectileDS = (ProjectileBehaviour) ds;
				Vector3 shootDirection = Quaternion.AngleAxis(minAngle + bulletAngleOffset * i, Vector3.up) * firePoint.forward;
				projectileDS.Shoot(firePoint.position, shootDirection, waveBulletSpeed, GetCurrentDamage());
				// Inclusive at both ends, so waveNumDoor + 1 bullets are deflectable, e.g. 10
				// bullets, door 2 and start 3 make bullets 3, 4 and 5 deflectable.
				projectileDS.ChangeDeflectable(i >= waveDoorNumMax && i <= waveDoorNumMax + waveNumDoor);
			}
		}

		shootPS.Play();
	}

    public void RightArmSmash()
	{
		Vector3 position = leftHitMarkerPS.transform.position;
		position.y = firePoint.position.y;

		OneArmBulletSmash(position);
	}

	public void LeftArmSmash()
	{
		Vector3 position = rightHitMarkerPS.transform.position;
		position.y = firePoint.position.y;

		OneArmBulletSmash(position);
	}

	public void OneArmBulletSmash(Vector3 position)
	{
		audioEntity.Play("bulletSmash", position);

		// Bullets cover a full circle from firePoint.forward, e.g. 12 bullets sit 30 degrees
		// apart.
		float anglePerShoot = 360.0f / smashBulletNum;

		// Chosen once per smash, so every bullet of one smash shares the same deflectable state.
		bool fromInside = Random.value < 0.5f;
		for (int i = 0; i < smashBulletNum; ++i)
		{
			DamageSource ds = RunManager.Instance.GetPoolManager().GetDamageSource(damageSourceId);

			if (ds != null)
			{
				ds.gameObject.SetActive(true);

				ProjectileBehaviour projectileDS = (ProjectileBehaviour) ds;
				Vector3 shootDirection = Quaternion.AngleAxis(anglePerShoot * i, Vector3.up) * firePoint.forward;
				projectileDS.Shoot(position, shootDirection, Random.Range(smashMinBulletSpeed, smashMaxBulletSpeed), smashDamage);
				projectileDS.ChangeDeflectable(fromInside);
			}
		}
	}

	// HEAVY SMASH
	public void HeavySmashHold()
	{
		StartCoroutine(HeavySmashHoldCoroutine());
	}

	// HEAVY SMASH
	private IEnumerator HeavySmashHoldCoroutine()
	{
		forceRotation = true;

		bigSmashMarkerPS.Play();
		audioEntity.Play("heavySmashCharge");

		// The boss tracks the player until 0.15 s before the hold ends, then stays still so the
		// aim is fixed, e.g. a 1.2 s hold tracks for 1.05 s.
		yield return new WaitForSeconds(heavySmashHoldTime - 0.15f);

		forceRotation = false;

		yield return new WaitForSeconds(0.15f);

		anim.Play("FinishHeavySmash");
	}
	public void HeavySmashCollision()
	{
		heavySmashDS.gameObject.SetActive(true);

		audioEntity.Play("heavySmash", heavySmashDS.GetPosition());

		if (secondPhase)
		{
			audioEntity.Play("smashGround", heavySmashDS.GetPosition());
		}
	}

	public Collider GetHeavySmashCollider()
	{
		return heavySmashDS.GetTrigger();
	}

	public void SpawnRing()
	{
		StartCoroutine(ShootRings());
	}

	IEnumerator ShootRings()
	{
		// Each ring's loop time is ringDuration split over ringLoops, e.g. 4 s and 2 loops give 2
		// s; in phase two a second ring follows half a loop later.
		float ringLoopDuration = ringDuration / ringLoops;
		ShootRing(ringLoopDuration);

		if (secondPhase)
		{
			yield return new WaitForSeconds(ringLoopDuration * 0.5f);
			ShootRing(ringLoopDuration);
		}

		yield return new WaitForSeconds(ringDuration);

		EndAttack();
	}

	void ShootRing(float loopDuration)
	{
		float bulletDistance = 12;
		int doorCount = 0;

		float angleByBullet = 360.0f / ringNumBullets;
		float angleDoorByBullet = 360.0f / ringNumDoors;

		audioEntity.Play("ring");

		// SPAWN BULLETS
		for (int i = 0; i < ringNumBullets; ++i)
		{
			DamageSource ds = poolManager.GetDamageSource(bulletRingId);

			if (ds != null)
			{
				ds.gameObject.SetActive(true);

				ProjectileBehaviour projectileDS = (ProjectileBehaviour)ds;
				Vector3 position = transform.position;
				position.y = firePoint.position.y;

				Vector3 direction = Quaternion.AngleAxis(angleByBullet * i, Vector3.up) * firePoint.forward;
				projectileDS.Shoot(position + direction * bulletDistance, direction, ringSpeed, GetCurrentDamage(), false);

				projectileDS.SetAdditionalMovementCenter(position);
				projectileDS.SetAdditionalMovementDuration(loopDuration);

				// Bullets from a door's start angle through ringDoorNumBullets bullets are
				// deflectable. The first bullet past that span advances doorCount and gets no
				// ChangeDeflectable call, and bullets before the next door's start are set
				// non-deflectable. E.g. 24 bullets (15 degrees apart), 4 doors (90 degrees apart)
				// and 2 per door: bullets 0 and 1 are deflectable, 2 advances the door, 3 to 5 are
				// not, and 6 and 7 are deflectable.
				if (angleByBullet * i >= angleDoorByBullet * doorCount)
				{
					if (angleByBullet * i < angleDoorByBullet * doorCount + angleByBullet * ringDoorNumBullets)
					{
						projectileDS.ChangeDeflectable(true);
					}
					else
					{
						++doorCount;
					}
				}
				else
				{
					projectileDS.ChangeDeflectable(false);
				}
			}
		}
	}

	public void SpawnShootingWall()
	{
		StartCoroutine(CheckShootingWall());
	}

	public IEnumerator CheckShootingWall()
	{
		shootingWall.Init();
		audioEntity.Play("createWall");

		// The camera offset is raised by 4 here and lowered by 4 in DestroyAllWallBullets, so the
		// two must stay paired.
		RunManager.Instance.GetLevelCamera().IncreaseFollowOffset(new Vector3(0, 4, 0));

		Vector3 direction = target - transform.position;
		direction.y = 0;
		// The wall goes on the side opposite the target, at the average of the two radii, e.g.
		// radii 10 and 20 give 15.
		shootingWall.SetPosition(-direction.normalized * ((roomInsideRadius + roomOutsideRadius) * 0.5f));

		Vector3 wallDirection = shootingWall.transform.position - transform.position;
		shootingWall.transform.rotation = Quaternion.LookRotation(wallDirection, Vector3.up);

		WorldManager.Instance.GetWaveManager().AddEnemy(shootingWall);

		// StartCoroutine runs ShootWalls up to its first wait at once, so the first volley exists
		// before the loop below checks for active bullets.
		Coroutine shoot = StartCoroutine(ShootWalls());
		while (shootingWall.gameObject.activeInHierarchy && AreWallBulletsActive())
		{
			yield return null;
		}

		anim.Play("AppearFromWall");

		StopCoroutine(shoot);
		shootingWall.KillEnemy();
		DestroyAllWallBullets();
	}

	IEnumerator ShootWalls()
	{
		float minShootRate = 0;

		float wallLength = roomOutsideRadius - roomInsideRadius;

		float bulletDistance = wallLength / wallNumBullets;

		float currWallRate = wallShootRate;
		while (currWallRate > minShootRate)
		{
			// The door start runs from 0 to wallNumBullets - wallDoorNumBullets - 1, and exactly
			// wallDoorNumBullets bullets from there are deflectable.
			int wallDoorNum = Random.Range(0, wallNumBullets - wallDoorNumBullets);
			for (int i = 0; i < wallNumBullets; ++i)
			{
				DamageSource ds = poolManager.GetDamageSource(shootingWallId);

				if (ds != null)
				{
					ds.gameObject.SetActive(true);

					ProjectileBehaviour projectileDS = (ProjectileBehaviour)ds;
					Vector3 position = transform.position;
					position.y = firePoint.position.y;

					Vector3 direction = (shootingWall.transform.position - transform.position).normalized;
					direction = Quaternion.AngleAxis(-10, Vector3.up) * direction;
					// Bullets line up along the wall direction turned 10 degrees, from
					// roomInsideRadius outward in steps of wallLength/wallNumBullets, e.g. radii
					// 10 and 20 with 5 bullets sit at 10, 12, 14, 16 and 18.
					position += direction * (roomInsideRadius + bulletDistance * i);

					projectileDS.Shoot(position, direction, -wallBulletSpeed, GetCurrentDamage(), false);
					projectileDS.ChangeDeflectable(i >= wallDoorNum && i < wallDoorNum + wallDoorNumBullets);
				}
			}

			// The interval shrinks by wallRateInc each volley and the loop ends once it is not
			// above zero, e.g. 2 and 0.5 give waits of 2, 1.5, 1 and 0.5. If wallRateInc is not
			// positive, only StopCoroutine ends it.
			yield return new WaitForSeconds(currWallRate);
			currWallRate -= wallRateInc;
		}
	}

	void DestroyAllWallBullets()
	{
		List<DamageSource> wallBullets = poolManager.GetAllDamageSources(shootingWallId);
		foreach (DamageSource curr in wallBullets)
		{
			// Only bullets still owned by the enemy are destroyed; any others are left as they
			// are.
			if (curr.GetSource() == Source.Enemy)
			{
				((ProjectileBehaviour) curr).Destroy();
			}
		}

		RunManager.Instance.GetLevelCamera().IncreaseFollowOffset(new Vector3(0, -4, 0));
	}

	bool AreWallBulletsActive()
	{
		List<DamageSource> wallBullets = poolManager.GetAllDamageSources(shootingWallId);
		foreach (DamageSource curr in wallBullets)
		{
			if (curr.GetSource() == Source.Enemy && curr.gameObject.activeInHierarchy == true)
			{
				return true;
			}
		}

		return false;
	}
}
