/*
 * Announces an unloaded scene, carrying that scene; building the event logs a fixed message.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnSceneUnloaded : Dorradex.Managers.Event
{
    public Scene SceneUnloaded;

    public OnSceneUnloaded(Scene sceneUnloaded)
    {
        SceneUnloaded = sceneUnloaded;
        Debug.Log("Scene Unloaded!");
    }
}
