/*
 * Stationary enemy that aims projectiles at its target on a timer, and can hide, drown or appear
 * under outside control. Drowning blocks shooting until Appear clears it. Death plays the hide
 * animation and raises the death event without calling the base KillEnemy; the DisableEntity
 * animation event relayed by ShootingTentacleAnimationEvents is what disables it.
 */
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.AI;

public class ShootingTentacle : EnemyBehaviour
{
	[SerializeField] private ParticleSystem hidePS;
	private bool dodgeMode;
	bool drowned;

	protected override void Awake()
    {
        base.Awake();
		// Movement is switched off once in Awake; Init never turns it back on.
		basicStats.canMove = false;
    }

    public override void Init()
	{
		base.Init();
		canReceiveDamage = true;
		dodgeMode = false;
		drowned = false;

		// Clears any speed or rate bonus left by an earlier SetDodgeMode, so a reused tentacle
		// starts at base rates.
		basicStats.bulletSpeedIncrement = 0;
		basicStats.attackRateIncrement = 0;

		audioEntity.Play("spawn");
	}

	protected override void UpdateBehaviour()
	{
		SpotTarget();
		Rotate();

		if (!isAttacking)
		{
			// When the countdown drops below zero it calls AttackTrigger; EndAttack reloads the
			// timer with the current attack rate.
			if ((attackTimer -= Time.deltaTime) < 0) AttackTrigger();
		}
	}

	public override void Shoot()
    {
		// A drowned tentacle skips the whole shot, including EndAttack, so isAttacking stays set
		// until it is reset elsewhere.
		if (drowned) return;

		DamageSource damageSource = poolManager.GetDamageSource(damageSourceId);
		if (damageSource != null)
		{
			damageSource.gameObject.SetActive(true);

			Vector3 direction = target - rotationRoot.position;
			// Spread of -30 to 29 degrees around the direct line to the target.
			direction = Quaternion.AngleAxis(Random.Range(-30, 30), Vector3.up) * direction;

			ProjectileBehaviour bullet = (ProjectileBehaviour)damageSource;
			bullet.Shoot(firePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
			// In dodge mode shots can't be deflected, so the player has to dodge them.
			bullet.ChangeDeflectable(!dodgeMode);
		}

		base.Shoot();
		EndAttack();
	}

	/// <summary>
	/// Replaces the base EndAttack entirely: resets idle and attack state, reloads the timer, and
	/// clears a pending isHit trigger.
	/// </summary>
	public override void EndAttack()
	{
		idleTimer = 0;
		isAttacking = false;
		attackTimer = GetCurrentAttackRate();
		anim.ResetTrigger("isHit");
	}

	public void SetDodgeMode(int bulletSpeedInc, int attackRateInc)
	{
		dodgeMode = true;
		AddBulletSpeedIncrement(bulletSpeedInc);
		AddAttackRateIncrement(attackRateInc);
	}

	public override void KillEnemy(DamageSource ds = null)
	{
		ResetAllAnimTriggers();
		// Health is zeroed first, so the later Appear, Hide and Drown calls all return early.
		basicStats.currentHealth = 0;
		anim.Play("Hide", -1, 0);
		audioEntity.Play("death");
		eventBus.Publish(new OnEnemyDeath(this, ds));
	}

	public void Appear() // Animation
	{
		if (basicStats.currentHealth <= 0) return;

		canReceiveDamage = true;
		hidePS.Stop();

		anim.Play("Spawn", -1, 0);
		audioEntity.Play("spawn");
		drowned = false;
	}
	public void Hide()
	{
		if (basicStats.currentHealth <= 0) return;

		canReceiveDamage = false;
		ResetAllAnimTriggers();

		anim.Play("Hide", -1, 0);
		audioEntity.Play("death");
	}

	public void Drown()
	{
		if (basicStats.currentHealth <= 0) return;
		canReceiveDamage = false;
		hidePS.Play();

		anim.Play("Drown", -1, 0);
		audioEntity.Play("hide");
		drowned = true;
	}
}
