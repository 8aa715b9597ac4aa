/*
 * Announces a loaded scene; building the event logs the scene's ToString text.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnSceneLoaded : Dorradex.Managers.Event
{
    public Scene SceneLoaded;

    public OnSceneLoaded(Scene sceneLoaded)
    {
        SceneLoaded = sceneLoaded;
        Debug.Log("Scene" + SceneLoaded.ToString() + "Loaded!");
    }
}
