/*
 * Passes the animation's shoot event on to the linked Ermit's Shoot.
 */
using UnityEngine;

public class ErmitAnimationEvents : MonoBehaviour
{
    [SerializeField]
    private Ermit owner;

    private void ShootEvent()
    {
        owner.Shoot();
    }
}
