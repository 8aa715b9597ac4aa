using System.Collections;
using Dorradex.Managers;
using UnityEngine;

/// <summary>
/// Robot jailed in the W1 quest 04 room: choosing the release answer (which the dialog offers
/// only with the required item) frees it when the dialog ends, completing quest 4, after which it
/// runs the shop in the run hub.
/// </summary>
public class PrisionerRobot : InteractiveDialog
{
    private const int QuestId = 4;

    [Header("PRISONER ROBOT")]
    [SerializeField] private string answerForRelease;

    private bool released;

    protected override void OnAnswerChosen(OnAnswerChosen eventData)
    {
        if (eventData.Answer.answerKey == answerForRelease)
        {
            released = true;
        }
    }

    protected override void OnDialogFinished(OnDialogFinished eventData)
    {
        if (eventData.Dialog == dialog && released)
        {
            StartCoroutine(LeaveJail());
            return;
        }
        base.OnDialogFinished(eventData);
    }

    private IEnumerator LeaveJail()
    {
        eventBus.Publish(new OnCutsceneStarted());
        AppController.Instance.FadeToBlack(1f, 0f);
        // The robot leaves while the screen is black.
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.25f);

        AppController.Instance.GetProgressionManager().CompleteQuest(QuestId);
        DisableInteractiveObject();
        AppController.Instance.FadeToBlack(0f, 0f);
        eventBus.Publish(new OnCutsceneFinished());
        // Last, since deactivating stops this coroutine.
        gameObject.SetActive(false);
    }
}
