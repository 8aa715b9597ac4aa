/*
 * Forwards the shoot animation event to the Cell's Shoot.
 */
using UnityEngine;

public class CellAnimationEvents : MonoBehaviour
{
    [SerializeField] private Cell owner;

    void ShootEvent()
    {
        owner.Shoot();
    }
}
