/*
 * Relays the tentacle animation's shoot event and its disable event to the linked
 * ShootingTentacle.
 */
using UnityEngine;

public class ShootingTentacleAnimationEvents : MonoBehaviour
{
	[SerializeField] private ShootingTentacle owner;

	void ShootEvent()
	{
		owner.Shoot();
	}

	private void DisableEntityEvent()
	{
		owner.DisableEntity();
	}
}
