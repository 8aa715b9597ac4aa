/*
 * Announces a finished key rebind for one input interaction.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnKeyRebinded : Dorradex.Managers.Event
{
    public InputInteraction Interaction;
    public bool FirstTime;

    /// <summary>
    /// Building the event already updates the input UI's button and sprite for the current device;
    /// the two strings go only to that call and are not stored.
    /// </summary>
    public OnKeyRebinded(InputInteraction inputInteraction, string translatedButton, string buttonName)
    {
        Interaction = inputInteraction;

        var inputManager = AppController.Instance.GetInputManager();
        inputManager.GetInputUI().SetButtonAndSpriteOfInput(inputInteraction, inputManager.UsingController(), translatedButton, buttonName);
    }
}
