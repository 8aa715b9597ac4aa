/*
 * Asks listeners to stop every playing sound; it carries no data.
 */
using Dorradex.Managers;
using UnityEngine;

public class StopAllSounds : Dorradex.Managers.Event
{
    public StopAllSounds()
    {

    }
}
