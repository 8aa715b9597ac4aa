/*
 * Relays the landing animation's event to the linked Blob's Shoot.
 */
using UnityEngine;

public class BlobAnimationEvents : MonoBehaviour
{
	[SerializeField] private Blob owner;

	void ShootEvent()
	{
		owner.Shoot();
	}
}
