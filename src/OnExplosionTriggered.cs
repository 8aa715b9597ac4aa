/*
 * Signals that an explosion was triggered; it carries no data.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnExplosionTriggered : Dorradex.Managers.Event
{
    public OnExplosionTriggered()
    {

    }
}
