/*
 * Dialog NPC that moves aside, through the active W2Quest01RoomController, when the chosen answer
 * matches answerForMoving; otherwise it becomes interactive again each time its dialog ends.
 */
using Dorradex.Managers;
using UnityEngine;

public class EggEater : InteractiveDialog
{
    [SerializeField] private string answerForMoving;

    private bool moving;

    protected override void OnAnswerChosen(OnAnswerChosen eventData)
    {
        if (eventData.Answer.answerKey == answerForMoving)
        {
            ((W2Quest01RoomController)WorldManager.Instance.GetActiveRoom()).MoveEggEater();
            // This flag keeps OnDialogFinished from re-enabling interaction after the NPC has
            // moved.
            moving = true;
            DisableInteractiveObject();
        }
    }

    protected override void OnDialogFinished(OnDialogFinished eventData)
    {
        if (!moving)
        {
            EnableInteraction();
        }
    }
}
