/*
 * Relays the ShootEvent animation event to its Fred's Shoot.
 */
using UnityEngine;

public class FredAnimationEvents : MonoBehaviour
{
	[SerializeField] private Fred owner;

	private void ShootEvent()
	{
		owner.Shoot();
	}
}
