/*
 * Signals that a dialog was triggered; it carries no data.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnDialogTriggered : Dorradex.Managers.Event
{
    public OnDialogTriggered()
    {

    }
}
