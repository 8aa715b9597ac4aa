/*
 * Signals that video settings were opened; it carries no data.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnVideoSettingsOpened : Dorradex.Managers.Event
{
    public OnVideoSettingsOpened()
    {

    }
}
