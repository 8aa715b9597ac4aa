/*
 * Relays the attack animation's shoot event to the linked Wraith.
 */
using UnityEngine;

public class WraithAnimationEvents : MonoBehaviour
{
	[SerializeField] private Wraith owner;

	void ShootEvent()
	{
		owner.Shoot();
	}
}
