/*
 * Signals the player's active ended; EffectManager removes the gunslinger grey filter.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnPlayerActiveFinished : Dorradex.Managers.Event
{
    public OnPlayerActiveFinished()
    {

    }
}
