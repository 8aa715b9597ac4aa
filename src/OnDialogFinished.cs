/*
 * Signals that a dialog finished, carrying the finished DialogSO.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnDialogFinished : Dorradex.Managers.Event
{
    public DialogSO Dialog;

    public OnDialogFinished(DialogSO dialog)
    {
        Dialog = dialog;
    }
}
