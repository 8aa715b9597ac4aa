/*
 * Relays the animation's shoot event to the linked Grage's Shoot.
 */
using UnityEngine;

public class GrageAnimationEvents : MonoBehaviour
{
    [SerializeField]
    private Grage owner;
    
    private void ShootEvent()
    {
        owner.Shoot();
    }
}
