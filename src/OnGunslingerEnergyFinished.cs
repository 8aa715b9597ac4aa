/*
 * Signals the gunslinger ran out of energy; construction logs "No Energy".
 */
using Dorradex.Managers;
using UnityEngine;

public class OnGunslingerEnergyFinished : Dorradex.Managers.Event
{
    public OnGunslingerEnergyFinished()
    {
        Debug.Log("No Energy");
    }
}
