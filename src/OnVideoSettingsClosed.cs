/*
 * Signals that video settings were closed; it carries no data.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnVideoSettingsClosed : Dorradex.Managers.Event
{
    public OnVideoSettingsClosed()
    {

    }
}
