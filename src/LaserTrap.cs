/*
 * Sets this object's AreaBehaviour damage once at start: 10, minus the unlocked laser trap damage
 * reduction taken as a percentage of 10.
 */
using Dorradex.Managers;
using UnityEngine;

public class LaserTrap : MonoBehaviour
{
    private AreaBehaviour damageSource;

    private void Start()
    {
        damageSource = GetComponent<AreaBehaviour>();

        damageSource.SetDamage(10 - 10 * AppController.Instance.GetProgressionManager().GetUnlocks().GetLaserTrapDamageReduction() / 100);
    }
}
