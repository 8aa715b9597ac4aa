/*
 * Forwards the shoot animation event to the Spiky's Shoot.
 */
using UnityEngine;

public class SpikyAnimationEvents : MonoBehaviour
{
    [SerializeField] private Spiky owner;

    void ShootEvent()
    {
        owner.Shoot();
    }

    void RecoverEvent()
    {
        
    }
}
