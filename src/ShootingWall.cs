/*
 * A fixed enemy that cannot move, turn, attack or see; the empty overrides switch off its
 * per-frame logic, path reset and animator updates.
 */
using Dorradex.Managers;
using UnityEngine;

public class ShootingWall : EnemyBehaviour
{
	protected override void Awake()
	{
		base.Awake();

		basicStats.canMove = false;
		basicStats.canRotate = false;
		basicStats.canAttack = false;

		sightStats.canSee = false;
	}

	protected override void UpdateBehaviour()
	{

	}

    public override void ResetPath() {}

	protected override void UpdateAnimatorValues()
	{

	}
}
