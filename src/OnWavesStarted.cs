/*
 * Signals that waves have started; the event carries no data.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnWavesStarted : Dorradex.Managers.Event
{
    public OnWavesStarted()
    {

    }
}
