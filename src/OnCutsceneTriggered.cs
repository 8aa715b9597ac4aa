/*
 * Reports a cutscene trigger, carrying the collider that set it off.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnCutsceneTriggered : Dorradex.Managers.Event
{
    public Collider Trigger;

    public OnCutsceneTriggered(Collider trigger)
    {
        Trigger = trigger;
    }
}
