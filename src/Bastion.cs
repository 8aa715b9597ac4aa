/*
 * Runs a boss with three attacks chosen in DoRandomAttack: a charge, a jump that ends in disc
 * volleys, and rings of snake projectiles. UpdateBehaviour chases and rotates while idle, and it
 * calls CheckCharge every frame to aim and then track a charge run. Several steps go on only when
 * animation events arrive through BastionAnimationEvents, such as Charge, ShootDiscsCoroutine,
 * ShootDisc and ShootSnakes. Two endless coroutines started in Init spawn pooled cell minions and
 * fire sideways bullets during a charge run. The isAttacking, isCharging and hasCharged flags are
 * shared by all these paths, and EndCharge resets them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Dorradex.Managers;
using UnityEngine.AI;

public class Bastion : Boss
{

	/// <summary>
	/// Bullets fired when a charge ends; angleWindow is the total width of that fan in degrees.
	/// </summary>
	private int numBulletsExplosion;
	private int angleWindow;

	/// <summary>
	/// Disc attack settings: discs per jump, seconds between discs, bullets in each disc ring, and
	/// the speed of those bullets.
	/// </summary>
	private int numDiscs;
	private float timeBtwDiscs;
	private int numBulletsPerDisc;
	private float discSpeed;

	/// <summary>
	/// Seconds in the air after the fixed 1.3 s take-off; Start also uses it as the landing
	/// marker's lifetime.
	/// </summary>
	private float jumpTime;
	private float spawnRadius;

	/// <summary>
	/// Size of the cell pool, and the active-enemy ceiling checked in CreateCell; spawnRate is the
	/// spawn interval in whole seconds.
	/// </summary>
	private int maxCells;
	private int spawnRate;

	private float timeBtwBulletsCharge; 

	/// <summary>
	/// deflectableSnakesPercent is read as a percentage and rolled once per snake; snakeId is the
	/// pool id of the snake projectile; only the parity of currRing is used, in ShootSnakes.
	/// </summary>
	private int numSnakesPerRing;
	private float timeBtwSnakes;
	private int numRings;
	private int deflectableSnakesPercent;
	private int snakeId;
	private int currRing;

	/// <summary>
	/// isCharging covers the aiming phase and hasCharged covers the run itself; outside a charge
	/// attack both are false.
	/// </summary>
	private bool isCharging;
	private bool hasCharged;
	private float velocityIncrease;
	private float secondsCharging;
	private float  chargeDamage;

	/// <summary>
	/// Distance left in the current run, counted down each frame in CheckCharge until the impact
	/// fires.
	/// </summary>
	private float chargeDistance;
	private List<EnemyBehaviour> cells;

	[Header("BASTION")]
	[SerializeField] private Transform armFirePoint;
	[SerializeField] private Transform backFirePoint;

	[SerializeField] private GameObject snakeProjDS;

	[SerializeField] private GameObject cellPrefab;
	[SerializeField] private GameObject chargePS;
	[SerializeField] private ParticleSystem markHitPS;
	[SerializeField] private ParticleSystem snakesPS;
	[SerializeField] private ParticleSystem breakGroundPS;
	[SerializeField] private ParticleSystem hitGroundPS;

	[SerializeField] private SpriteRenderer chargeImage;
	[SerializeField] private LayerMask collisionLayer;

	/// <summary>
	/// Reads tunables by fixed index, so enemyData.variables must hold all 18 values in exactly
	/// this order; the int casts truncate fractional values.
	/// </summary>
	protected override void GetStatsDataNormal()
	{
		base.GetStatsDataNormal();
		secondsCharging = enemyData.variables[0];
		velocityIncrease = enemyData.variables[1];
		chargeDamage = enemyData.variables[2];
		numBulletsExplosion = (int)enemyData.variables[3];
		angleWindow = (int)enemyData.variables[4];

		numDiscs = (int)enemyData.variables[5];
		timeBtwDiscs = enemyData.variables[6];
		numBulletsPerDisc = (int)enemyData.variables[7];
		discSpeed = enemyData.variables[8];

		jumpTime = enemyData.variables[9];
		spawnRadius = enemyData.variables[10];
		maxCells = (int)enemyData.variables[11];
		spawnRate = (int)enemyData.variables[12];

		timeBtwBulletsCharge = enemyData.variables[13];

		numRings = (int)enemyData.variables[14];
		numSnakesPerRing = (int)enemyData.variables[15];
		timeBtwSnakes = enemyData.variables[16];
		deflectableSnakesPercent = (int)enemyData.variables[17];
	}

	protected override void Start()
	{
		base.Start();

		// Builds the whole cell pool up front, all inactive; CreateCell only reactivates these and
		// never instantiates more.
		cells = new List<EnemyBehaviour>();
		for (int i = 0; i < maxCells; i++)
		{
			EnemyBehaviour cell = Instantiate(cellPrefab, entityRoot).GetComponent<EnemyBehaviour>();
			cell.gameObject.SetActive(false);
			cells.Add(cell);
		}

		// One snake projectile is instantiated as a template and registered with the pool at a
		// count of 30; its id is what ShootSnake later requests.
		DamageSource snakeBullet = Instantiate(snakeProjDS, entityRoot).GetComponent<DamageSource>();
		poolManager.AddDamageSource(snakeBullet.gameObject, 30);
		snakeId = snakeBullet.GetId();

		ParticleSystem.MainModule main = markHitPS.main;
		// Makes the landing marker last exactly as long as the boss stays airborne in Jump.
		main.startLifetime = jumpTime;
	}

	public override void Init()
	{
		base.Init();
		
		// Clears all charge state, so a reused boss starts idle with a kinematic body; only Charge
		// makes the body dynamic.
		isAttacking = false;
		isCharging = false;
		hasCharged = false;

		rb.velocity = Vector3.zero;
		rb.isKinematic = true;
		chargePS.SetActive(false);
		chargeImage.enabled = false;

		// Both loops never exit on their own, and they run during every attack as well as idle
		// time.
		StartCoroutine(SpawnCell());
		StartCoroutine(ShootChargeBullets());
	}

	protected override void ApplyContactDamageToPlayer()
    {
		// During the run, contact deals chargeDamage with the second argument false; at any other
		// time it deals the usual contactDamage with true.
		if (hasCharged)
		{
			eventBus.Publish(new OnPlayerEnemyCollide(chargeDamage, false));
		}
		else
		{
			eventBus.Publish(new OnPlayerEnemyCollide(contactDamage, true));
		}
	}

	protected override void UpdateBehaviour()
	{
		// Chasing and the attack countdown happen only while idle, so an attack freezes pathing
		// until EndAttack clears isAttacking.
		if (!isAttacking)
		{
			SpotTarget();
			if (IsPathCompleted()) Move();
			if ((attackTimer -= Time.deltaTime) <= 0) DoRandomAttack();
		}

		// Rotation continues while aiming a charge, so the aim rays in CheckCharge follow the
		// boss's facing; it stops during the run and during the other attacks.
		if ((isAttacking && isCharging) || !isAttacking) Rotate();
		CheckCharge();
	}

	protected override void Move()
    {
        if (!basicStats.canMove) return;

		if (targetSpotted || followingTarget)
		{
			UpdatePath(true);
		}
    }

	protected override void DoRandomAttack()
	{
		base.DoRandomAttack();

		// Nothing to do when the base class left no attack available.
		if (availableAttacks.Count <= 0) return;

		ResetPath();

		switch (availableAttacks[currAttack].attack)
		{
			case BossAttacks.bCharge:
				PrepareForCharging();
				break;
			case BossAttacks.bDiscs:
				StartCoroutine(Jump());
				break;
			case BossAttacks.bSnakes:
				// Only the animation starts here; the rings follow from the animation events that
				// reach ShootRingsCoroutine and ShootSnakes.
				anim.Play("SnakeStart");
				break;
		}
    }

	public override void KillEnemy(DamageSource ds = null)
	{
		// Stops navigation and hides the charge line before the base death logic, so neither
		// carries on into the dissolve.
		agent.ResetPath();

		chargeImage.enabled = false;
		visualEffects.Dissolve(true, 4);

		base.KillEnemy(ds);
	}

	public override void KillAllMinions()
	{
		base.KillAllMinions();
		// Only cells that are currently active are killed; pooled inactive ones stay untouched for
		// reuse.
		foreach (var cell in cells)
		{
			if (cell.gameObject.activeInHierarchy)
			{
				cell.KillEnemy();
			}
		}
	}

	protected override void UpdateAnimatorValues()
	{
		base.UpdateAnimatorValues();
		anim.SetBool("isAttacking", isAttacking);
	}

	public void BreakGround()
	{
		breakGroundPS.Play();
	}

	#region CHARGING

	void PrepareForCharging()
	{
		ResetPath();
		// Aiming runs for secondsCharging; the run itself starts later, when the StartCharge
		// animation calls Charge.
		StartCoroutine(Charging(secondsCharging));
	}

	private IEnumerator Charging(float secondsCharging)
	{
		anim.Play("Charging", -1, 0);

		isCharging = true;
		chargeImage.enabled = true;
		// A faint charge line (alpha 0.3) marks the aiming phase; Charge raises the alpha to 1 for
		// the run.
		Color col = chargeImage.color;
		col.a = 0.3f;
		chargeImage.color = col;

		yield return new WaitForSeconds(secondsCharging);

		anim.Play("StartCharge", -1, 0);
		audioEntity.Play("charge");
	}

	/// <summary>
	/// The state switches from aiming to running here, so CheckCharge stops raycasting and starts
	/// counting chargeDistance down.
	/// </summary>
	public void Charge() // Animation event
	{
		isCharging = false;
		hasCharged = true;

		chargePS.SetActive(true);
		rb.isKinematic = false;
		// The run speed is basicStats.speed times velocityIncrease; CheckCharge subtracts distance
		// at this same rate.
		rb.velocity = basicStats.speed * velocityIncrease * rotationRoot.forward;
		// Uses the destination last set by the aim rays; if no ray ever hit, an older destination
		// is used.
		chargeDistance = (destination - transform.position).magnitude;

		// The NavMeshAgent is disabled so it cannot override the rigidbody's position during the
		// run; EndCharge re-enables it.
		agent.enabled = false;

		Color col = chargeImage.color;
		col.a = 1f;
		chargeImage.color = col;

        audioEntity.Play("run");
    }

	/// <summary>
	/// Impact at the end of a run: fires the fan of bullets, then ends both the charge state and
	/// the attack.
	/// </summary>
	void ShootCharge()
	{
		Shoot();
		anim.Play("ChargeCollision", -1, 0);
		audioEntity.Play("impact");

		for (int i = 0; i < numBulletsExplosion; i++)
		{
			DamageSource damageSource = poolManager.GetDamageSource(damageSourceId);
			if (damageSource != null)
			{
				damageSource.gameObject.SetActive(true);
				damageSource.SetActiveTime(6);
				damageSource.SetLifeTime(6);

				Vector3 direction = rotationRoot.forward;
				// Each bullet gets its own slice of the fan (integer division). With angleWindow
				// 90 and 6 bullets, the slice is 15, so bullet 2 gets a random angle in [30, 45)
				// minus 45, which is -15 to 0 degrees, turned around the reverse of the facing.
				float angle = angleWindow / numBulletsExplosion;
				direction = Quaternion.AngleAxis(-angleWindow * 0.5f + Random.Range(angle * i, angle * (i + 1)), Vector3.up) * -direction;

				ProjectileBehaviour bullet = (ProjectileBehaviour)damageSource;
				bullet.Shoot(firePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
			}
		}

		EndCharge();
		EndAttack();
	}

	void EndCharge()
	{
		agent.enabled = true;
		idleTimer = 0;
		chargeDistance = 0;
		isAttacking = false;
		hasCharged = false;
		anim.ResetTrigger("isHit");

		isCharging = false;

		rb.velocity = Vector3.zero;
		rb.isKinematic = true;

		// After every impact the boss is stunned for 2 seconds.
		alteredStates.ApplyStun(2, true);

		chargePS.SetActive(false);
		chargeImage.enabled = false;
	}
	/// <summary>
	/// Runs every frame but does nothing outside an attack; during the aiming phase it places the
	/// destination, and during the run it measures progress.
	/// </summary>
	void CheckCharge()
	{
		if (!isAttacking)
		{
			return;
		}

		float col_Width = 8;

		if (isCharging)
		{
			for (int i = 0; i < 3; i++)
			{
				Vector3 raySpawnPoints = transform.position;
				raySpawnPoints.y = 1;

				// With col_Width 8 the three rays are offset -0.8, 0 and 0.8 along the boss's
				// right axis, cast from height 1 for up to 200 units.
				float side = -col_Width * 0.1f + col_Width * 0.1f * i;

				RaycastHit hit;
				if (Physics.Raycast(raySpawnPoints + rotationRoot.right * side, rotationRoot.forward, out hit, 200f, collisionLayer))
				{
					// Each hit overwrites destination, so the last ray that hits (the rightmost)
					// decides the target.
					destination = hit.point;
				}
			}

			chargeImage.size = new Vector2(chargeImage.size.x, (destination - transform.position).magnitude);
		}
		else if (hasCharged)
		{
			// Example: speed 5 and velocityIncrease 4 remove 20 units per second, so a 20-unit run
			// reaches the 0.5 threshold after about 0.98 s.
			chargeDistance -= Time.deltaTime * basicStats.speed * velocityIncrease;
			if (chargeDistance <= 0.5f)
			{
				ShootCharge();
			}
			chargeImage.size = new Vector2(chargeImage.size.x, chargeDistance);
		}
	}
	private IEnumerator ShootChargeBullets()
	{
		while (true)
		{
			// Fires only while hasCharged is true, so the sideways volleys come only during the
			// run phase.
			yield return new WaitForSeconds(timeBtwBulletsCharge);
			if (hasCharged)
			{
				ShootChargeRun();
			}
		}
	}
	private void ShootChargeRun()
	{
		// Two bullets: i = 0 goes to the boss's right and i = 1 to its left.
		for (int i = 0; i < 2; i++)
		{
			DamageSource damageSource = poolManager.GetDamageSource(damageSourceId);
			if (damageSource != null && damageSource.GetDamageType() == DamageType.Projectile)
			{
				damageSource.gameObject.SetActive(true);

				Vector3 direction = rotationRoot.right;
				direction *= (i % 2 == 0 ? 1 : -1);

				ProjectileBehaviour bullet = (ProjectileBehaviour)damageSource;
				bullet.Shoot(firePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
			}
		}
	}
	#endregion

	/// <summary>
	/// For the whole flight the boss has no hitbox and takes no damage; ShootDiscs turns both back
	/// on.
	/// </summary>
	private IEnumerator Jump()
	{
		anim.Play("Jump", -1, 0);
		hitBox.gameObject.SetActive(false);
		canReceiveDamage = false;
		audioEntity.Play("jump");

        yield return new WaitForSeconds(1.3f);

        markHitPS.Play();

        yield return new WaitForSeconds(jumpTime);

        // Always lands at the world origin, facing the target, whatever its position was before.
        transform.position = Vector3.zero;
		LookAtPosition(target);

		anim.Play("Land", -1, 0);
	}
	
	public void ShootDiscsCoroutine()
    {
		StartCoroutine(ShootDiscs());
	}

	/// <summary>
	/// Damage is restored as the disc attack starts; EndAttack runs only after the wait that
	/// follows the last disc.
	/// </summary>
	private IEnumerator ShootDiscs()
	{
		hitBox.gameObject.SetActive(true);
		canReceiveDamage = true;

		for (int i = 0; i < numDiscs; i++)
		{
			// The first disc fires at once; each later one replays the ShootDisc animation, whose
			// event calls ShootDisc.
			if (i == 0) ShootDisc();
			else anim.Play("ShootDisc", -1, 0);
			yield return new WaitForSeconds(timeBtwDiscs);
		}

		EndAttack();
	}

	/// <summary>
	/// Fires a full ring of bullets with a contiguous run marked deflectable.
	/// </summary>
	public void ShootDisc()
	{
		int deflectableBullets = 8;
		// Integer division: 24 bullets give 15 degrees between them.
		float angle = 360 / numBulletsPerDisc;
		// With 24 bullets windowIndex falls in 0 to 15; if it is 5, the bullets with index 6
		// through 12 become deflectable.
		int windowIndex = Random.Range(0, numBulletsPerDisc - deflectableBullets);

		hitGroundPS.Play();
		audioEntity.Play("hitGround");
		RunManager.Instance.GetEffectManager().ShakeCamera(0.2f, 0.5f);

		for (int i = 0; i < numBulletsPerDisc; i++)
		{
			DamageSource damageSource = poolManager.GetDamageSource(damageSourceId);
			if (damageSource != null)
			{
				damageSource.gameObject.SetActive(true);

				ProjectileBehaviour bullet = (ProjectileBehaviour)damageSource;
				bullet.SetActiveTime(10);
				bullet.SetLifeTime(10);
				bullet.ChangeDeflectable(i > windowIndex && i < windowIndex + deflectableBullets);

				Vector3 direction = rotationRoot.forward;
				direction.y = 0;
				direction = Quaternion.AngleAxis(angle * i, Vector3.up) * direction;

				bullet.Shoot(armFirePoint.position, direction, discSpeed, GetCurrentDamage(), true);
			}
		}
	}

	IEnumerator SpawnCell()
	{
		while(true)
        {
			// spawnRate is an int, so the interval is in whole seconds.
			yield return new WaitForSeconds(spawnRate);
			CreateCell();
		}
		
	}

	void CreateCell()
	{
		// A cell spawns only while the active-enemy count is at most maxCells, and at most one
		// cell per call.
		if (WorldManager.Instance.GetWaveManager().GetActiveEnemies().Count <= maxCells)
		{
			
			for (int i = 0; i < maxCells; i++)
			{
				if (!cells[i].gameObject.activeInHierarchy)
				{
					// Places the first inactive pooled cell on a floor point within spawnRadius of
					// the boss, then registers it with the wave manager.
					cells[i].transform.position = WorldManager.Instance.GetFloorPoint(transform.position,spawnRadius, false, true);
					cells[i].Init();
					WorldManager.Instance.GetWaveManager().AddEnemy(cells[i]);
					break;
				}
			}
		}
	}


	public void ShootRingsCoroutine()
	{
		StartCoroutine(ShootRings());
	}

	private IEnumerator ShootRings()
	{
		snakesPS.Play();

		for (int i = 0; i < numRings; i++)
		{
			anim.Play("SnakeShoot", -1, 0);
			audioEntity.Play("snakes");
			yield return new WaitForSeconds(timeBtwSnakes);
			// currRing increases after each wait, so the next SnakeShoot event sees the other
			// parity.
			currRing++;
		}

		anim.Play("SnakeEnd", -1, 0);
		snakesPS.Stop();

		EndAttack();
	}

	public void ShootSnakes()
	{
		// Integer division. With 8 snakes the spacing is 45 degrees, and even rings are turned
		// 22.5 degrees so they interleave with the odd rings.
		float increment = 360 / numSnakesPerRing;

		Vector3 dir = rotationRoot.forward;
		dir.y = 0;

		if (currRing % 2 == 0) dir = Quaternion.AngleAxis(increment * 0.5f, Vector3.up) * dir;

		for (int i = 0; i < numSnakesPerRing; i++)
		{
			Vector3 direction = Quaternion.AngleAxis(increment * i, Vector3.up) * dir;
			StartCoroutine(ShootSnake(direction));
		}
	}

	private IEnumerator ShootSnake(Vector3 direction)
	{
		// One roll per snake: at 25 percent, Random.value below 0.25 makes all four segments
		// deflectable.
		bool deflectable = Random.value <  deflectableSnakesPercent * 0.01f;
		ProjectileBehaviour bullet;
		// Each snake is four projectiles fired 0.1 s apart along one direction, each taken from
		// the current back fire point.
		for (int i = 0; i < 4; i++)
		{
			
			DamageSource damageSource = poolManager.GetDamageSource(snakeId);
			if (damageSource != null)
			{
				damageSource.gameObject.SetActive(true);
				bullet = (ProjectileBehaviour)damageSource;	
				bullet.ChangeDeflectable(deflectable);

				bullet.Shoot(backFirePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
			}
			yield return new WaitForSeconds(0.1f);
		}
	}
}
