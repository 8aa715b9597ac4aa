/*
 * Starts the Turret's ShootTurret coroutine from the animation's shoot event.
 */
using UnityEngine;

public class TurretAnimationEvents : MonoBehaviour
{
    [SerializeField] private Turret owner;

    private void ShootEvent()
    {
        StartCoroutine(owner.ShootTurret());
    }
}
