/*
 * An interactive object that opens a DialogSO when used and plays its speaking animation. When
 * that dialog ends, it returns to the start animation and either re-enables or disables
 * interaction. It subscribes to dialog-finished and answer-chosen events in Start, after the base
 * set-up, and unsubscribes in OnDestroy. Both handlers are virtual, so subclasses can react to
 * other dialogs or to answers.
 */
using Dorradex.Managers;
using UnityEngine;

public class InteractiveDialog : InteractiveObject
{
    [Header("DIALOGS")]
    [SerializeField] protected DialogSO dialog;

    [Header("ANIMATIONS")]
    [SerializeField] protected bool interactableAfterDialog = true;
    [SerializeField] protected Animator anim;
    [SerializeField] protected string startAnimName = "Idle";
    [SerializeField] protected string interactAnimName = "Speak";

    protected override void Start()
    {
        base.Start();
        eventBus.Subscribe<OnDialogFinished>(OnDialogFinished);
        eventBus.Subscribe<OnAnswerChosen>(OnAnswerChosen);

        if(anim != null)
            anim.Play(startAnimName, 0, -1);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The null check keeps destruction from throwing when the bus was never assigned.
        if (eventBus != null)
        {
            eventBus.Unsubscribe<OnDialogFinished>(OnDialogFinished);
            eventBus.Unsubscribe<OnAnswerChosen>(OnAnswerChosen);
        }
    }

    protected override void Interact()
    {
        base.Interact();
        RunManager.Instance.GetUIManager().GetDialogUI().StartDialog(dialog);
        if(anim != null)
            anim.Play(interactAnimName, 0, -1);
    }

    protected virtual void OnDialogFinished(OnDialogFinished eventData)
    {
        // Every instance receives every dialog-finished event, so only this object's own dialog is
        // handled.
        if(eventData.Dialog == dialog)
        {
            if(anim != null)
                anim.Play(startAnimName, 0, -1);

            if (interactableAfterDialog)
                EnableInteraction();
            else
                DisableInteractiveObject();
        }
    }

    protected virtual void OnAnswerChosen(OnAnswerChosen eventData)
    {

    }
}
