/*
 * Signals an unpause; EffectManager restores time scale to one on it.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnGameUnpaused : Dorradex.Managers.Event
{
    public OnGameUnpaused()
    {

    }
}
