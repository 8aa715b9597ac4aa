/*
 * Announces a loaded world together with the scene it was loaded into; building the event logs a
 * fixed message.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnWorldLoaded : Dorradex.Managers.Event
{
    public World WorldLoaded;
    public Scene SceneLoaded;

    public OnWorldLoaded(World worldLoaded, Scene sceneLoaded)
    {
        WorldLoaded = worldLoaded;
        SceneLoaded = sceneLoaded;
        Debug.Log("World Loaded!"); 
    }
}
