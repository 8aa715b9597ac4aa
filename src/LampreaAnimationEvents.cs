/*
 * Relays the by-name ShootEvent call to the serialized Lamprea's Shoot.
 */
using UnityEngine;
public class LampreaAnimationEvents : MonoBehaviour
{
    [SerializeField] private Lamprea owner;

    private void ShootEvent()
    {
        owner.Shoot();
    }
}
