/*
 * Relays the animation's ShootEvent to the linked DefleKT, so bullets leave on the frame that
 * carries the event.
 */
using UnityEngine;

public class DefleKTAnimationEvents : MonoBehaviour
{
    [SerializeField] private DefleKT owner;

    private void ShootEvent()
    {
        owner.Shoot();
    }
}
