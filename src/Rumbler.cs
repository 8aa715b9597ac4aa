using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Drives the current gamepad's motors for a while and stops them when the time is up.
/// </summary>
public class Rumbler : MonoBehaviour
{
    private float rumbleTimer;
    private bool rumbling;

    /// <summary>
    /// Runs both motors at constant speeds for duration seconds of real time, so hit-stop slow
    /// motion does not stretch the rumble.
    /// </summary>
    public void RumbleConstant(float low, float high, float duration)
    {
        Gamepad pad = Gamepad.current;
        if (pad == null)
        {
            return;
        }
        pad.SetMotorSpeeds(low, high);
        rumbleTimer = duration;
        rumbling = true;
    }

    private void Update()
    {
        if (!rumbling)
        {
            return;
        }
        rumbleTimer -= Time.unscaledDeltaTime;
        if (rumbleTimer <= 0f)
        {
            StopRumble();
        }
    }

    private void OnDisable()
    {
        if (rumbling)
        {
            StopRumble();
        }
    }

    private void StopRumble()
    {
        rumbling = false;
        Gamepad.current?.ResetHaptics();
    }
}
