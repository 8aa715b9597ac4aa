/*
 * Guardian character for a dodge trial. After its main dialog, an accept answer disables
 * interaction and opens the quest room door; without an accept, interaction comes back when the
 * dialog ends. The retry path fades out, moves the active player to the trial room centre, fades
 * back in, announces the end of the cutscene and starts the retry dialog. When that dialog ends,
 * the room's dodge test starts. The success and fail dialogs both turn interaction off.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FactoryGuardian : InteractiveDialog
{
    private RunManager run;
    private ProgressionManager progression;

    [SerializeField] private W3Quest01RoomController questRoom;
    [SerializeField] private Transform trialRoomCentre;
    [SerializeField] private DialogSO retryDialog;
    [SerializeField] private DialogSO successDialog;
    [SerializeField] private DialogSO failDialog;
    [SerializeField] private List<string> acceptChallengeAnswers;
    [SerializeField] private List<string> rejectChallengeAnswers;

    private bool challengeAccepted = false;

    private void Awake()
    {
        run = RunManager.Instance;
        progression = AppController.Instance.GetProgressionManager();
    }

    public void StartRetryDialog()
    {
        StartCoroutine(StartRetryDialogCoroutine());
    }

    public void StartSuccessDialog()
    {
        RunManager.Instance.GetUIManager().GetDialogUI().StartDialog(successDialog);
        DisableInteractiveObject();
    }

    public void StartFailDialog()
    {
        RunManager.Instance.GetUIManager().GetDialogUI().StartDialog(failDialog);
        DisableInteractiveObject();
    }

    private IEnumerator StartRetryDialogCoroutine()
    {
        // The player is moved only after the fade duration plus 0.3 s has passed.
        AppController.Instance.FadeToBlack(1, 0);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.3f);

        run.GetActivePlayer().SetPosition(trialRoomCentre.position);

        AppController.Instance.FadeToBlack(0, 0);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.3f);
        
        eventBus.Publish(new OnCutsceneFinished());
        RunManager.Instance.GetUIManager().GetDialogUI().StartDialog(retryDialog);
    }

    /// <summary>
    /// Switches the inherited trigger object on or off.
    /// </summary>
    public void EnableTrigger(bool state)
    {
        trigger.gameObject.SetActive(state);
    }

    /// <summary>
    /// This replaces the base handling entirely: the animator is not reset to its start animation,
    /// and interactableAfterDialog is ignored.
    /// </summary>
    protected override void OnDialogFinished(OnDialogFinished eventData)
    {
        if(eventData.Dialog == dialog)
        {
            // Interaction comes back only while no accept answer has been chosen.
            if(!challengeAccepted)
                EnableInteraction();
        }
        if(eventData.Dialog == retryDialog)
        {
            questRoom.StartDodgeTest();
        }
    }

    protected override void OnAnswerChosen(OnAnswerChosen eventData)
    {
        // Answers in neither list, including the reject answers, leave the state unchanged.
        if (acceptChallengeAnswers.Contains(eventData.Answer.answerKey))
        {
            DisableInteractiveObject();
            // Nothing resets this flag, so once a challenge is accepted the main dialog no longer
            // re-enables interaction.
            challengeAccepted = true;
            questRoom.OpenDoor(true);
        }
    }
}
