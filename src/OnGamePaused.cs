/*
 * Signals a game pause; EffectManager drops time scale to zero on it.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnGamePaused : Dorradex.Managers.Event
{
    public OnGamePaused()
    {

    }
}
