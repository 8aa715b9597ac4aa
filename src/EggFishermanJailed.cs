/*
 * Jailed dialog NPC with two answer hooks: one enables dialog on the linked jailor, the other runs
 * a fade sequence that hides the fisherman, grants the Fisherman quest item and removes this
 * object. Outside code can toggle its dialog interaction directly. It can also play a separate
 * dialog once the fisherman is saved, which turns interaction off.
 */
using System.Collections;
using Dorradex.Managers;
using UnityEngine;

public class EggFishermanJailed : InteractiveDialog
{
    [SerializeField] private GameObject mesh;
    [SerializeField] private DialogSO dialogWhenSaved;
    [SerializeField] private string answerForJailorActivation;
    [SerializeField] private string answerForExit;
    [SerializeField] private TheJailor jailor;

    private bool questCompleted;

    public void TriggerDialogWhenSaved()
    {
        RunManager.Instance.GetUIManager().GetDialogUI().StartDialog(dialogWhenSaved);
        DisableInteraction();
    }

    public void ActivateDialogInteraction(bool newState)
    {
        if (newState)
        {
            EnableInteraction();
            return;
        }

        DisableInteraction();
    }

    protected override void OnAnswerChosen(OnAnswerChosen eventData)
    {
        if (eventData.Answer.answerKey == answerForJailorActivation)
        {
            jailor.ActivateDialogInteraction(true);
        }

        // Both keys are checked independently rather than as else-if, so an answer matching both
        // would trigger both actions.
        if (eventData.Answer.answerKey == answerForExit)
        {
            StartCoroutine(OnDialogFinishedCoroutine());
        }
    }

    protected override void OnDialogFinished(OnDialogFinished eventData)
    {
        base.OnDialogFinished(eventData);
    }

    private IEnumerator OnDialogFinishedCoroutine()
    {
        eventBus.Publish(new OnCutsceneStarted());

        AppController.Instance.FadeToBlack(1f, 0f);
        // Waiting the fade duration plus 0.25 s ensures the screen is fully black before the mesh
        // disappears.
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.25f);

        mesh.SetActive(false);

        AppController.Instance.FadeToBlack(0f, 0f);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.1f);

        // The item is granted only after the fade back in, so the player sees the empty spot
        // before control returns.
        AppController.Instance.GetProgressionManager().AddQuestItem(QuestItemType.Fisherman);
        DisableInteractiveObject();
        // No yield may follow this line: deactivating the object stops its coroutines at their
        // next yield, so the publish below runs only because it comes straight after.
        gameObject.SetActive(false);
        eventBus.Publish(new OnCutsceneFinished());
    }
}
