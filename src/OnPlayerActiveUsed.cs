/*
 * Signals the player's active was used; EffectManager may enable the grey filter.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnPlayerActiveUsed : Dorradex.Managers.Event
{
    public OnPlayerActiveUsed()
    {

    }
}
