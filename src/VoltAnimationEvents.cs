/*
 * Relays the animation's ShootEvent to the linked Volt, so it fires on the frame that carries the
 * event.
 */
using UnityEngine;

public class VoltAnimationEvents : MonoBehaviour
{
    [SerializeField] private Volt owner;

    private void ShootEvent()
    {
        owner.Shoot();
    }
}
