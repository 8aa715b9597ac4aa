/*
 * Announces that a scene began unloading; building the event logs the scene's ToString text
 * between spaces.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnSceneStartedUnloading : Dorradex.Managers.Event
{
    public Scene SceneUnloaded;

    public OnSceneStartedUnloading(Scene sceneUnloaded)
    {
        SceneUnloaded = sceneUnloaded;
        Debug.Log("Scene " + SceneUnloaded.ToString() + " started unloading!");
    }
}
