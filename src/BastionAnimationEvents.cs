/*
 * Forwards animation events from the boss's animated object to the linked Bastion, so the clip
 * timing decides when charges, discs, snakes, spawn end and ground effects happen.
 */
using UnityEngine;

public class BastionAnimationEvents : MonoBehaviour
{
    [SerializeField] private Bastion owner;

	void ChargeEvent()
	{
		// Called from animation
		owner.Charge();
	}

	private void ShootDiscsEvent()
	{
		owner.ShootDiscsCoroutine();
	}

	private void ShootDiscEvent()
	{
		owner.ShootDisc();
	}

	private void ShootRingsEvent()
	{
		owner.ShootRingsCoroutine();
	}

	private void ShootSnakesEvent()
	{
		owner.ShootSnakes();
	}

	private void EndSpawnEvent()
	{
		owner.EndSpawn();
	}

	private void BreakGroundEvent()
	{
		owner.BreakGround();
	}
}
