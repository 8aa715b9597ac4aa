/*
 * Dialog NPC that reacts to answers: choosing the configured repair answer makes the active room,
 * cast to W2Quest02RoomController, activate the boat, and any dialog end switches this NPC off.
 */
using Dorradex.Managers;
using UnityEngine;

public class BoatKeeper : InteractiveDialog
{
    [SerializeField] private DialogSO successDialog;
    [SerializeField] private string answerForBoatRepair;

    /// <summary>
    /// Called from outside to play the follow-up dialog; interaction is then turned off.
    /// </summary>
    public void StartSuccessDialog()
    {
        RunManager.Instance.GetUIManager().GetDialogUI().StartDialog(successDialog);
        DisableInteractiveObject();
    }

    protected override void OnAnswerChosen(OnAnswerChosen eventData)
    {
        if (eventData.Answer.answerKey == answerForBoatRepair)
        {
            ((W2Quest02RoomController)WorldManager.Instance.GetActiveRoom()).ActivateBoat();
        }
    }

    protected override void OnDialogFinished(OnDialogFinished eventData)
    {
        DisableInteractiveObject();
    }
}
