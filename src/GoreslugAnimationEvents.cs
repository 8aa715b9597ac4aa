/*
 * Relays the ShootEvent animation event to its Goreslug's Shoot.
 */
using UnityEngine;

public class GoreslugAnimationEvents : MonoBehaviour
{
	[SerializeField] private Goreslug owner;

	private void ShootEvent()
	{
		owner.Shoot();
	}
}
