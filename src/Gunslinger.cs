/*
 * Runs a player character that fires while the attack input is held and deflects projectiles with
 * a short shotgun area. Pressing attack sets a shooting flag. FixedUpdate then starts an attack
 * when the rate timer allows, and animation events call Attack and EndAttack. Each shot drains an
 * energy pool of 0–100, and deflected projectiles refill it; at zero the character stays in a
 * low-energy state until the pool is back at 100, and that state changes laser reach and width and
 * bullet cooldown. Three variants use single bullets, a three-bullet spread or a continuous laser,
 * and the active ability places pooled turrets that read their stats from here.
 */
using System.Collections;
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.InputSystem;

public class Gunslinger : PlayerBehaviour
{
	[Header("GUNSLIGER")]
	[SerializeField] private GameObject laserDS;
	[SerializeField] private GameObject gunDS;
	[SerializeField] private GameObject shotgunDS;
	[SerializeField] private GameObject turretPrefab;
	[SerializeField] private BoneLookAt chestAim;
	[SerializeField] private SpriteRenderer energyMarker;
	[SerializeField] private Color chargedColor;
	[SerializeField] private Color chargingColor;
	[SerializeField] private ParticleSystem recoverEnergyEffect;
	[SerializeField] private ParticleSystem loseEnergyEffect;
	[SerializeField] private ParticleSystem gunShootPS;
	
	/// <summary>
	/// How many turrets one activation tries to place, read from variables[6].
	/// </summary>
	private int activeTurrets;
	/// <summary>
	/// Size of the turret pool built once in Start.
	/// </summary>
	private int maxTurrets;
	/// <summary>
	/// Set when a deflect runs and cleared when a shot starts; turrets placed in between get it
	/// through Init and fire shotgun blasts instead of bullets.
	/// </summary>
	private bool shotgunUsed;
	/// <summary>
	/// True from the attack press until the input is cancelled; FixedUpdate only starts attacks
	/// while it holds.
	/// </summary>
	private bool shooting;
	private List<GunslingerTurret> turrets;
	private AreaBehaviour shotgun;

	private bool energyLow;
	/// <summary>
	/// Kept between 0 and 100 by the clamps in both energy methods.
	/// </summary>
	private float energyCount;
	private float gunEnergy;
	private float shotgunEnergy;
	
	private float range;
	/// <summary>
	/// Percentage used in the low-energy state both to cut laser reach and to lengthen the bullet
	/// cooldown.
	/// </summary>
	private int lowPercent;

	/// <summary>
	/// Spread in degrees for the Beta side bullets; the cast drops any fraction.
	/// </summary>
	private float angle;

	private float tickRate;
	private float laserWidthFullEnergy;
	private float laserWidthLowEnergy;

	private TurretStats stats;
	private LaserBehaviour laser;
	
	protected override void Awake()
	{
		base.Awake();
		
		eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
	}

	protected override void Start()
	{
		base.Start();
		
		// Stats come from playerData.variables by fixed index; indices 11 to 13 mean different
		// things per variant, see LoadExtraGunslingerStats.
		attackRateTimer = basicStats.attackRate;
		energyCount = 100f;
		turrets = new List<GunslingerTurret>();
		maxTurrets = (int)playerData.variables[0];
		
		stats.rate = playerData.variables[1];
		stats.range = playerData.variables[2];
		stats.bulletSpeed = playerData.variables[3];
		stats.damageMult = playerData.variables[4];
		stats.activeTime = playerData.variables[5];
		activeTurrets = (int)playerData.variables[6];
		gunEnergy = playerData.variables[7];
		shotgunEnergy = playerData.variables[8];
		range = playerData.variables[9];
		lowPercent = (int)playerData.variables[10];
		LoadExtraGunslingerStats();
		
		if (charVariant == CharacterVariant.Alpha || charVariant == CharacterVariant.Beta)
		{
			// Alpha and Beta pool ten copies of the gun source, whose id becomes mainWeaponId for
			// ShootBullet; range serves as both life time and active time.
			DamageSource gun = Instantiate(gunDS, entityRoot).GetComponent<DamageSource>();
			gun.SetLifeTime(range);
			gun.SetActiveTime(range);
			poolManager.AddDamageSource(gun.gameObject, 10);
			mainWeaponId = gun.GetId();
		}
		
		if (charVariant == CharacterVariant.Gamma)
		{
			laser = Instantiate(laserDS, entityRoot).GetComponent<LaserBehaviour>();
			laser.SetTickTime(tickRate);
			// The laser is one instance that is switched on and off, not fired repeatedly.
			poolManager.AddDamageSource(laser.gameObject, 1, false);
			mainWeaponId = laser.GetId();
		}
		
		shotgun = Instantiate(shotgunDS, entityRoot).GetComponent<AreaBehaviour>();
		// The shotgun's deflector trigger becomes deflectShield, which
		// OnDamageSourceDeflectorCollide compares against.
		deflectShield = shotgun.GetDeflectorTrigger();
		shotgun.SetActiveTime(deflectStats.duration);
		shotgun.gameObject.SetActive(false);
		
		// Turrets are created inactive; UseActive reuses them by turning inactive ones back on.
		for (int i = 0; i < maxTurrets; ++i)
		{
			GunslingerTurret turret = Instantiate(turretPrefab, entityRoot).GetComponent<GunslingerTurret>();
			turret.gameObject.SetActive(false);
			turrets.Add(turret);
		}
	}

	protected override void OnDestroy()
	{
		if (AppController.Instance == null)
		{
			return;
		}
		
		base.OnDestroy();
		
		eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);

		// Matches the subscription made in OnInputMapSwitched when the Game map becomes active.
		inputManager.GetInputMap("Game").FindAction("Attack").canceled -= FinishShooting;
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		
		// Switches the laser off on the first physics step where shooting is false but the laser
		// is still on.
		if (charVariant == CharacterVariant.Gamma && !shooting && laser.gameObject.activeSelf)
		{
			audioEntity.Stop("laser");
			laser.Disable();
		}

		if (basicStats.canAttack && !isAttacking && !isDeflecting && attackRateTimer <= 0.0f && shooting)
		{
			// Targets within 1.5 units of the fire point start no attack.
			if ((target - firePoint.position).magnitude > 1.5f)
			{
				shotgunUsed = false;
				// Energy is drained before the laser check, so while the laser is already on this
				// branch drains gunEnergy every step its conditions hold, without starting a new
				// attack.
				UpdateGunEnergy();
				
				if (charVariant == CharacterVariant.Gamma && laser.gameObject.activeInHierarchy)
				{
					return;
				}

				// Rotation is locked and the body snapped to face the target on the flat plane, so
				// the attack animation plays toward it.
				isAttacking = true;
				SetCanRotate(false);

				Vector3 forward = target - transform.position;
				forward.y = 0f;
				rotationRoot.transform.rotation = Quaternion.LookRotation(forward);
			}
		}
	}

	protected override void AttemptToDeflect(InputAction.CallbackContext context)
	{
		// Deflecting is blocked while the attack input is held.
		if (!shooting)
		{
			base.AttemptToDeflect(context);
		}
	}

	protected override void Rotate()
	{
		if (basicStats.canRotate)
		{
			if (!IsMoving())
			{
				return;
			}
			
			Vector3 direction = movement;
			// When movement points more than 90° away from the chest aim, the body faces against
			// movement: aiming north while moving south gives 180°, so the body keeps facing
			// north.
			if (Vector3.Angle(movement, chestAim.GetForward()) > 90.0f)
			{
				direction = -movement;
			}
			
			direction.y = 0f;
			// Blends 10·deltaTime of the way each call; at 60 fps that is about 0.17 per frame.
			rotationRoot.transform.rotation = Quaternion.Lerp(
				rotationRoot.transform.rotation, 
				Quaternion.LookRotation(direction), 
				10f * Time.deltaTime
			);
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();

		if (!isSpawning)
		{
			chestAim.LookAtXZ(target);
			// When standing still, the whole body turns to the target at the player's own height.
			if (!IsMoving())
			{
				Vector3 tmpTarget = new Vector3(target.x, transform.position.y, target.z);
				rotationRoot.transform.LookAt(tmpTarget);
			}
		}
		
		UpdateLaserPosition();
		// The shotgun area follows the fire point every frame, whether or not it is active.
		shotgun.SetPosition(firePoint.position);
	}

	protected override void UseActive()
	{
		// Each activation places up to activeTurrets turrets in free slots; if every slot is busy
		// nothing is placed and UseActive in the base is not called. The base runs once a press, with
		// the first turret (if the first finds no free slot, neither do the later ones).
		for (int i = 0; i < activeTurrets; ++i)
		{
			for (int j = 0; j < maxTurrets; ++j)
			{
				if (!turrets[j].gameObject.activeInHierarchy)
				{
					turrets[j].gameObject.SetActive(true);
					turrets[j].Init(shotgunUsed);
					// The turret is put on the floor point below the player.
					turrets[j].transform.position = WorldManager.Instance.GetFloorPoint(transform.position);
					if (i == 0) base.UseActive();
					break;
				}
			}
		}
	}

	private void UpdateGunEnergy()
	{
		if (energyLow)
		{
			return;
		}
		
		// Energy is clamped at 0: with gunEnergy 15 and 10 left, it becomes 0 and LoseEnergy runs.
		if (energyCount < gunEnergy)
		{
			energyCount = 0f;
		}
		else
		{
			energyCount -= gunEnergy;
		}
		
		if (!energyLow && energyCount <= 0f)
		{
			LoseEnergy();
		}
		
		SetMarkerBasedOnEnergy();
	}

	private void UpdateShotgunEnergy()
	{
		if (bulletDeflected)
		{
			return;
		}
		
		// Refill is capped at 100: 95 + 20 gives 100.
		if (energyCount + shotgunEnergy > 100f)
		{
			energyCount = 100f;
		}
		else
		{
			energyCount += shotgunEnergy;
		}
		
		// The low-energy state only ends when the pool is full again, not on any refill.
		if (energyLow && energyCount >= 100f)
		{
			RecoverEnergy();
		}
		
		SetMarkerBasedOnEnergy();
	}

	private void RecoverEnergy()
	{
		audioEntity.Play("getEnergy");
		energyCount = 100f;
		energyLow = false;
		energyMarker.color = chargedColor;
		recoverEnergyEffect.Play();
		SetMarkerBasedOnEnergy();
	}

	private void LoseEnergy()
	{
		audioEntity.Play("noEnergy");
		energyCount = 0f;
		energyLow = true;
		energyMarker.color = chargingColor;
		loseEnergyEffect.Play();
		eventBus.Publish(new OnGunslingerEnergyFinished());
		SetMarkerBasedOnEnergy();
	}

	private void SetMarkerBasedOnEnergy()
	{
		// Maps energy to a z-rotation of the marker: 100 gives 0°, 50 gives −90°, 0 gives −180°.
		float angle = 180f - (energyCount / 100f * 180f);
		energyMarker.transform.localEulerAngles = new Vector3(0, 0, -angle);
	}

	/// <summary>
	/// Asks every pooled turret, active or not, and returns false if none owns the id.
	/// </summary>
	public bool IsDamageSourceFromTurret(int newId)
	{
		for (int i = 0; i < turrets.Count; ++i)
		{
			if (turrets[i].IsDamageSourceFromTurret(newId))
			{
				return true;
			}
		}

		return false;
	}

	protected override IEnumerator DeflectCoroutine()
	{
		shotgunUsed = true;
		shotgun.gameObject.SetActive(true);
		// Aims at a point 10 units ahead of the body at fire-point height, so the shotgun cone
		// stays level.
		Vector3 targetDirection = firePoint.position + rotationRoot.transform.forward * 10f;
		targetDirection.y = firePoint.position.y;
		shotgun.transform.LookAt(targetDirection);
		audioEntity.Play("deflect");
		RunManager.Instance.GetEffectManager().ShakeCamera(0.15f, 0.35f);
		eventBus.Publish(new OnPlayerDeflect());
		yield return new WaitForSeconds(deflectStats.duration);
		// Rotation comes back after the deflect duration, which Start also gave the shotgun as its
		// active time.
		SetCanRotate(true);
	}

	private void LoadExtraGunslingerStats()
	{
		if (charVariant == CharacterVariant.Beta)
		{
			// Index 11 is the spread angle for Beta but the laser tick rate for Gamma.
			angle = (int)playerData.variables[11];
		}
		if (charVariant == CharacterVariant.Gamma)
		{
			tickRate = playerData.variables[11];
			laserWidthFullEnergy = playerData.variables[12];
			laserWidthLowEnergy = playerData.variables[13];
		}
	}

	private void FinishShooting(InputAction.CallbackContext obj)
	{
		if (charVariant == CharacterVariant.Gamma)
		{
			audioEntity.Stop("laser");
			laser.Disable();
		}
		
		shooting = false;
	}
	
	protected override void AttemptToAttack(InputAction.CallbackContext obj)
	{
		// Only raises the flag; the attack itself starts in FixedUpdate.
		shooting = true;
	}

	private void UpdateLaserPosition()
	{
		if (charVariant == CharacterVariant.Gamma)
		{
			Vector3 forward = target - transform.position;
			forward.y = 0.0f;
			
			// In the low-energy state the reach shrinks by lowPercent: range 10 with lowPercent 30
			// gives 7.
			float percentRange = energyLow ? range - (range * lowPercent * 0.01f) : range;
			Vector3 endPos = firePoint.position + forward.normalized * percentRange;
			laser.SetPositions(firePoint.position, endPos);
			// Damage and width are refreshed every LateUpdate, so they follow the current stats
			// and energy state.
			laser.SetDamage(GetCurrentDamage());
			laser.SetSize(energyLow ? laserWidthLowEnergy : laserWidthFullEnergy);
		}
	}
	
	public override void Attack()
	{
		if (charVariant == CharacterVariant.Alpha || charVariant == CharacterVariant.Beta)
		{
			ShootBullet(0f);
			// Beta adds two bullets at +angle and −angle around the centre shot.
			if (charVariant == CharacterVariant.Beta)
			{
				ShootBullet(angle);
				ShootBullet(-angle);
			}

			audioEntity.Play("shoot");
		}
		
		if (charVariant == CharacterVariant.Gamma)
		{
			laser.gameObject.SetActive(true);
			audioEntity.Play("laser");
			eventBus.Publish(new OnPlayerAttack(laser));
		}
		
		gunShootPS.Play();
		RunManager.Instance.GetEffectManager().ShakeCamera(0.05f, 0.1f);
	}

	private void ShootBullet(float angleOffset)
	{
		// When the pool returns null, no bullet fires and no attack event is published.
		DamageSource bullet = RunManager.Instance.GetPoolManager().GetDamageSource(mainWeaponId);
		if (bullet != null)
		{
			bullet.gameObject.SetActive(true);
			ProjectileBehaviour projectile = (ProjectileBehaviour)bullet;
			Vector3 forward = target - firePoint.position;
			forward.y = 0f;
			// Turns the level aim direction around the vertical axis by the spread offset.
			forward = Quaternion.AngleAxis(angleOffset, Vector3.up) * forward;
			projectile.Shoot(firePoint.position, forward, GetCurrentBulletSpeed(), GetCurrentDamage());
			eventBus.Publish(new OnPlayerAttack(bullet));
		}
	}

	public override void EndAttack()
	{
		base.EndAttack();
		
		if (charVariant == CharacterVariant.Alpha || charVariant == CharacterVariant.Beta)
		{
			if (energyLow)
			{
				// Scales whatever timer base.EndAttack left: 0.5 with lowPercent 30 becomes 0.65.
				attackRateTimer += attackRateTimer * lowPercent * 0.01f;
			}
		}
	}
	
	protected override void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
	{
		DamageSource source = eventData.DamageSource;
		// Only hits on this character's own shield by projectiles from enemies or with no source
		// are handled.
		if (eventData.DeflectorCollider == deflectShield && source.GetDamageType() == DamageType.Projectile && (source.GetSource() == Source.Enemy || source.GetSource() == Source.None))
		{
			ProjectileBehaviour projectile = (ProjectileBehaviour)source;
			if (projectile.IsDeflectable())
			{
				Vector3 dir = source.GetPosition() - firePoint.position;
				// Sends the projectile on from the fire point toward the point where it was
				// caught, with that direction passed through auto-aim.
				Vector3 newDir = autoAim.GetAutoAimDirection(firePoint.position, dir, 20);
				
				newDir.y = 0f;
				
				if (source.GetSource() == Source.Enemy)
				{
					projectile.EnemyProjDeflectedByPlayer = true;
				}

				// Projectiles that deflecting cannot modify keep their own damage.
				float deflectDamage = projectile.IsModifiableByDeflect() ? GetCurrentDeflectDamage() : projectile.GetDamage();
				projectile.ChangeSource(Source.Player);
				projectile.Shoot(projectile.transform.position, newDir, GetCurrentBulletSpeed(), deflectDamage);
				// Each successful deflect refills energy.
				UpdateShotgunEnergy();
				ParryFeedback(projectile);
			}
		}
	}

	protected override void OnInputMapSwitched(OnInputMapSwitched eventData)
	{
		base.OnInputMapSwitched(eventData);
		
		if (eventData.NewInputMap == "Game")
		{
			// Ends shooting on release only while the Game map is active; leaving it removes the
			// handler.
			inputManager.GetInputMap("Game").FindAction("Attack").canceled += FinishShooting;
		}
		else
		{
			inputManager.GetInputMap("Game").FindAction("Attack").canceled -= FinishShooting;
		}
	}

	protected void OnRoomUnloaded(OnRoomUnloaded eventData)
	{
		// Each unloaded room leaves the character at full energy and with every turret off.
		RecoverEnergy();
		foreach (GunslingerTurret turret in turrets)
		{
			turret.DisableTurret();
		}
	}

	public AreaBehaviour GetShotgunDS()
	{
		return shotgun;
	}

	public TurretStats GetTurretStats()
	{
		return stats;
	}
}
