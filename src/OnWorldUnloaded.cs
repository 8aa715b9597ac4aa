/*
 * Announces an unloaded world together with the scene that was unloaded with it; building the
 * event logs a fixed message.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnWorldUnloaded : Dorradex.Managers.Event
{
    public World WorldUnloaded;
    public Scene SceneUnloaded;

    public OnWorldUnloaded(World worldUnloaded, Scene sceneUnloaded)
    {
        WorldUnloaded = worldUnloaded;
        SceneUnloaded = sceneUnloaded;
        Debug.Log("World Unloaded!");
    }
}
