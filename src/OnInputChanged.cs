/*
 * Announces a change of input type, with a helper that tests for a controller.
 */
using UnityEngine.InputSystem;
using Dorradex.Managers;
using UnityEngine;

public class OnInputChanged : Dorradex.Managers.Event
{
    public InputType NewInputType;

    public OnInputChanged(InputType newInputType)
    {
        NewInputType = newInputType;
    }

    /// <summary>
    /// True only for InputType.Controller; every other input type gives false.
    /// </summary>
    public bool IsController()
    {
        return NewInputType == InputType.Controller;
    }
}
