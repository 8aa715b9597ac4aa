/*
 * Relays ShootEvent and ShootLaserEvent calls to the referenced WattTF's Shoot and ShootLaser.
 */
using UnityEngine;

public class WattTFAnimationEvents : MonoBehaviour
{
    [SerializeField]
    private WattTF owner;

    private void ShootEvent()
    {
        owner.Shoot();
    }
    private void ShootLaserEvent()
    {
        owner.ShootLaser();
    }
}
