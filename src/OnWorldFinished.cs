/*
 * Announces a finished world, carrying it; building the event also logs a message.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnWorldFinished : Dorradex.Managers.Event
{
    public World WorldFinished;

    public OnWorldFinished(World worldFinished)
    {
        WorldFinished = worldFinished;
        Debug.Log("World Finished!");
    }
}
