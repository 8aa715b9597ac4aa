/*
 * A player character that throws pooled boomerangs. Start reads stats from playerData.variables by
 * index and pools numBoomerangs copies of one boomerang. Outside the active skill one boomerang is
 * held back; the active lifts that limit and zeroes the deflect cooldown for activeDuration. Each
 * throw or deflect raises a combo that scales travel distance for Alpha or size for Beta, and a
 * catch resets it. Boomerangs that return into the deflect shield are gathered until the end of
 * the frame and re-thrown together in a fan.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections;
using Dorradex.Managers;
using System.Collections.Generic;

public class Eradicator : PlayerBehaviour
{

	private BoomerangStats boomerangStats;

	[Header("ERADICATOR")]
	[SerializeField]
	private GameObject boomerangDS;
	[SerializeField]
	private ParticleSystem startActive;
	[SerializeField]
	private ParticleSystem activeLoop;
	[SerializeField]
	private GameObject boomerangMesh;

	private List<BoomerangBehaviour> boomerangs;
	private float activeDeviation;
	private float activeDuration;
	private int speedBoostPerc;

	private int numBoomerangs;
	private List<BoomerangBehaviour> deflectedBoomerangs;
	private bool coroutineRunning;

	private bool activeEnabled = false;
	private bool speedBoost = false;

	//Extra stats
	private int maxCombo = 0;
	private int currCombo = 0;
	private int comboIncPercent = 0;
	private float tickTime = 0;


	protected override void Start()
	{
		base.Start();

		deflectedBoomerangs = new List<BoomerangBehaviour>();

		// Indices 0 to 8 must exist for every variant; indices 9 to 11 are read only for Alpha and
		// Beta.
		numBoomerangs = (int)playerData.variables[0];
		boomerangStats.timeFloating = playerData.variables[1];
		boomerangStats.size = playerData.variables[2];
		boomerangStats.travelDistance = playerData.variables[3];
		boomerangStats.forwardSpeed = playerData.variables[4];
		boomerangStats.backwardSpeed = playerData.variables[5];
		activeDeviation = playerData.variables[6];
		activeDuration = playerData.variables[7];
		speedBoostPerc = (int)playerData.variables[8];

		LoadExtraEradicatorStats();

		boomerangs = new List<BoomerangBehaviour>();
		// A single template is configured with size and, for Beta, tick settings before it is
		// handed to the pool.
		BoomerangBehaviour boomerang = Instantiate(boomerangDS, entityRoot).GetComponent<BoomerangBehaviour>();

		boomerang.SetSize(boomerangStats.size);
		if (charVariant == CharacterVariant.Beta)
		{
			boomerang.SetTickTime(tickTime);
			boomerang.SetHitType(HitType.Tick);
		}

		poolManager.AddDamageSource(boomerang.gameObject, numBoomerangs, false);

		// The pool id from the template is what GetDamageSource and GetAllDamageSources use later.
		mainWeaponId = boomerang.GetId();

		// Keeping every pooled copy in boomerangs lets the active count and the combo stat loop
		// reach all of them, whether in flight or not.
		foreach (BoomerangBehaviour boom in poolManager.GetAllDamageSources(mainWeaponId))
		{

			boomerangs.Add(boom);
		}
		eventBus.Subscribe<OnRoomFinished>(OnRoomFinished);
	}

	private void UpdateBoomerangMeshes()
	{
		if (HasBoomerang())
		{
			ActivateMeshBoomerang();
		}
		else
		{
			DeactivateMeshBoomerang();
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		ApplySpeedBoost(false);
		ActivateMeshBoomerang();
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
		eventBus.Unsubscribe<OnRoomFinished>(OnRoomFinished);
	}

	//Tries to attack checking if there are boomerangs available
	protected override void AttemptToAttack(InputAction.CallbackContext context)
	{
		// With 3 boomerangs, 2 may be out normally and all 3 during the active.
		int maxBoomerangs = activeEnabled ? numBoomerangs : numBoomerangs - 1;
		if (GetCurrBoomerangsActive() < maxBoomerangs)
		{
			base.AttemptToAttack(context);
		}
	}

	//Called due an animation event
	public override void Attack()
	{
		if (!activeEnabled)
		{
			// Movement is boosted while a boomerang is out; during the active it is already
			// applied by UseActive.
			ApplySpeedBoost(true);
		}
		Vector3 direction = target - firePoint.position;

		// The combo is raised before the throw so the boomerang is shot with the new distance or
		// size.
		ApplyBoomerangStatChanges();

		DamageSource boomerang = poolManager.GetDamageSource(mainWeaponId);

		// When the pool yields nothing, the mesh, sound and event below still run, and the event
		// carries null.
		if (boomerang != null)
		{
			boomerang.gameObject.SetActive(true);
			((BoomerangBehaviour)boomerang).Shoot(firePoint.position, direction, GetCurrentDamage());
		}

		// The held mesh is hidden at release; EndAttack decides whether to show it again.
		DeactivateMeshBoomerang();
		audioEntity.Play("throwBoomerang");
		eventBus.Publish(new OnPlayerAttack(boomerang));
	}

	//Called due an animation event
	public override void EndAttack()
	{
		UpdateBoomerangMeshes();
		isAttacking = false;
		// The attack cooldown restarts when the animation ends, not when the boomerang leaves.
		attackRateTimer = GetCurrentAttackRate();
		SetCanRotate(true);
	}

	//Uses the active if not in 'active mode' and PREPARES everything to use in 'active mode'
	protected override void UseActive()
	{
		if (!activeEnabled)
		{
			base.UseActive();

			activeEnabled = true;
			// The deflect cooldown is zero while the active lasts; DisableActive restores it from
			// playerData.deflectCd.
			deflectStats.cooldown = 0;

			ApplySpeedBoost(true);

			startActive.Play();
			activeLoop.Play();
			UpdateBoomerangMeshes();

			// DisableActive runs after activeDuration unless OnRoomFinished calls it first; its
			// activeEnabled guard makes the later call do nothing.
			Invoke("DisableActive", activeDuration);
		}
	}

	//Disables 'active mode'
	public void DisableActive()
	{
		if (activeEnabled)
		{
			activeEnabled = false;
			deflectStats.cooldown = playerData.deflectCd;
			// The boost is kept while boomerangs are still out; CatchBoomerang removes it later.
			if (GetCurrBoomerangsActive() == 0)
			{
				ApplySpeedBoost(false);
			}

			startActive.Stop();
			activeLoop.Stop();
			// Ending the active disables the boomerang at the last index, numBoomerangs - 1, and
			// sets it to Idle.
			boomerangs[(numBoomerangs - 1)].Disable();
			boomerangs[(numBoomerangs - 1)].SetState(BoomerangState.Idle);
			UpdateBoomerangMeshes();

			eventBus.Publish(new OnPlayerActiveFinished());
		}
	}

	public override void IncreaseActiveCharges(int charges = 1)
	{
		// Charges cannot be gained while the active is running.
		if (!activeEnabled)
		{
			base.IncreaseActiveCharges(charges);
		}
	}

	// ---------- Boomerang Multiple Deflect -------------//

	private IEnumerator DeflectMultipleBoomerangs()
	{
		coroutineRunning = true;
		// Waiting until the end of the frame gathers every boomerang that hit the shield in the
		// same frame before any is thrown.
		yield return new WaitForEndOfFrame();

		ApplyBoomerangStatChanges();

		if (deflectedBoomerangs.Count == 1)
		{
			deflectedBoomerangs[0].Shoot(firePoint.position, target - firePoint.position, GetCurrentDamage());
			ParryFeedback(deflectedBoomerangs[0]);
		}
		else
		{
			// The switcher gives angles -d, +d, -2d, +2d, -3d for i = 0 to 4, where d is
			// activeDeviation; it increments after each odd index. With two or more boomerangs,
			// none goes straight at the target.
			int switcher = 1;

			for (int i = 0; i < deflectedBoomerangs.Count; i++)
			{
				switcher *= -1;
				Vector3 deviation = (Quaternion.AngleAxis(activeDeviation * switcher, Vector3.up) * (target - firePoint.position));
				deflectedBoomerangs[i].Shoot(firePoint.position, deviation, GetCurrentDamage());
				ParryFeedback(deflectedBoomerangs[i]);

				if (i % 2 != 0)
				{
					switcher++;
				}
			}
		}

		coroutineRunning = false;
		// The list is emptied after throwing so the next batch starts fresh.
		deflectedBoomerangs.Clear();
	}

	protected override void PlayerDeath(DamageSource damageSource)
	{
		base.PlayerDeath(damageSource);
		DeactivateMeshBoomerang();
	}

	//Called if the boomerang 'reaches' the player
	public void CatchBoomerang()
	{
		// A catch ends the combo, so the next throw starts again at 1.
		currCombo = 0;
		if (!activeEnabled)
		{
			ApplySpeedBoost(false);
		}
		UpdateBoomerangMeshes();
		attackRateTimer = GetCurrentAttackRate();

		ActivateMeshBoomerang();
		audioEntity.Play("recoverBoomerang");
	}

	// MESH BOOMERANG -----------//

	private void ActivateMeshBoomerang()
	{
		// The activeInHierarchy checks skip SetActive calls that would change nothing.
		if (!boomerangMesh.activeInHierarchy)
		{
			boomerangMesh.SetActive(true);
		}
	}

	private void DeactivateMeshBoomerang()
	{
		if (boomerangMesh.activeInHierarchy)
		{
			boomerangMesh.SetActive(false);
		}
	}

	protected override void UpdateAnimatorValues()
	{
		base.UpdateAnimatorValues();
		anim.SetBool("hasBoomerang", HasBoomerang());
	}

	private void ApplySpeedBoost(bool apply)
	{
		// The speedBoost flag makes the increment apply once and be removed once, so repeated
		// calls do not stack.
		if (apply && !speedBoost)
		{
			AddSpeedIncrement(speedBoostPerc);
			speedBoost = true;
		}

		if (!apply && speedBoost)
		{
			AddSpeedIncrement(-speedBoostPerc);
			speedBoost = false;
		}
	}

	private void LoadExtraEradicatorStats()
	{
		//First, we ensure the parameters exists
		if (charVariant == CharacterVariant.Alpha || charVariant == CharacterVariant.Beta)
		{
			comboIncPercent = (int)playerData.variables[9];
			maxCombo = (int)playerData.variables[10];
			if (charVariant == CharacterVariant.Beta)
			{
				tickTime = playerData.variables[11];
			}
		}
	}

	// Modifies the extra stats of the boomerangs based on the current combo
	private void ApplyBoomerangStatChanges()
	{
		// The combo climbs by one per throw or deflect batch and stops at maxCombo.
		if (currCombo < maxCombo)
		{
			currCombo++;
		}

		// During the active the factor is at its cap regardless of currCombo.
		int incFactor = activeEnabled ? comboIncPercent * maxCombo : comboIncPercent * currCombo;
		foreach (BoomerangBehaviour boomerang in boomerangs)
		{
			if (charVariant == CharacterVariant.Alpha)
			{
				// Alpha grows travel distance, e.g. 10 + 10*5*3*0.01 = 11.5 at 5% and combo 3.
				boomerang.SetMaxDistance(boomerangStats.travelDistance + (boomerangStats.travelDistance * incFactor * 0.01f));
			}
			if (charVariant == CharacterVariant.Beta)
			{
				// Beta scales size the same way; base size 1 with a factor of 10 gives 1.1.
				boomerang.SetSize(boomerangStats.size + (boomerangStats.size * incFactor * 0.01f));
			}
		}
	}

	protected override void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
	{
		base.OnDamageSourceDeflectorCollide(eventData);
		DamageSource damageSource = eventData.DamageSource;
		// Only boomerangs that hit this player's own shield are taken. Setting them to Idle stops
		// their movement until the coroutine re-throws them.
		if (eventData.DeflectorCollider == deflectShield && damageSource.GetDamageType() == DamageType.Boomerang)
		{
			BoomerangBehaviour boomerang = (BoomerangBehaviour)damageSource;
			boomerang.SetState(BoomerangState.Idle);
			deflectedBoomerangs.Add(boomerang);

			// One coroutine serves a whole batch; later hits in the same frame only join the list.
			if (!coroutineRunning)
			{
				StartCoroutine(DeflectMultipleBoomerangs());
			}
		}
	}

	private void OnRoomFinished(OnRoomFinished eventData)
	{
		// Finishing a room ends the active early.
		DisableActive();
	}

	//-------------- GETTERS & SETTERS -------------//

	public BoomerangStats GetBoomerangStats()
	{
		return boomerangStats;
	}

	public List<BoomerangBehaviour> GetBoomerangs()
	{
		return boomerangs;
	}

	public bool ActiveBoomerangUsed()
	{
		// This is true only when every boomerang is out, which the limit allows only during the
		// active.
		return GetCurrBoomerangsActive() == numBoomerangs;
	}

	public int GetCurrBoomerangsActive()
	{
		int count = 0;
		foreach (BoomerangBehaviour boomerang in boomerangs)
		{
			// A boomerang counts as out when its pooled object is active; disabled ones count as
			// held.
			if (boomerang.gameObject.activeInHierarchy)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// This uses the same limit as AttemptToAttack and drives both the held mesh and the animator
	/// flag.
	/// </summary>
	public bool HasBoomerang()
	{
		int maxBoomerangs = activeEnabled ? numBoomerangs : numBoomerangs - 1;
		return GetCurrBoomerangsActive() < maxBoomerangs;
	}
}
