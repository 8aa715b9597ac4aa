/*
 * Spins the object about a world-space axis, scaling the speed each frame by a curve sampled
 * across a repeating period. With loop on, the spin reverses halfway through each period and turns
 * back at its end.
 */
using UnityEngine;

public class CurveRotation : MonoBehaviour
{
    private int direction;
    private float durationTimer;
    private float intensity;

    [SerializeField]
    private bool loop;
    [SerializeField]
    private Vector3 axis;
    [SerializeField]
    private float speed;
    [SerializeField]
    private float curveDuration = 1f;
    [SerializeField]
    private AnimationCurve intensityCurve;

    void OnEnable()
    {
        direction = 1;
        durationTimer = 0;
        intensity = 1;
    }

    void Update()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        durationTimer += Time.deltaTime;
        // Example with curveDuration 2: after 1 s the direction flips to -1, and after 2 s it
        // flips back to 1 and the timer restarts at 0.
        if (durationTimer > curveDuration * 0.5f && loop && direction == 1)
        {
            direction *= -1;
        }
        if (durationTimer > curveDuration)
        {
            if(loop && direction == -1)
            {
                direction *= -1;
            }           
            // The timer is reset to 0 rather than reduced by the duration, so any overshoot is
            // dropped and the curve is sampled within 0 to 1.
            durationTimer = 0;
        }
        intensity = intensityCurve.Evaluate(durationTimer / curveDuration);

        float finalSpeed = speed * intensity * Time.deltaTime;
        transform.Rotate(direction * finalSpeed * axis, Space.World);
    }

    public void SetSpeed(float newSpeed)
    {
        speed = newSpeed;
    }

    public void SetDuration(float newDuration)
    {
        curveDuration = newDuration;
    }

    public void RandomizeCurvePos()
    {
        // Starting the period at a random point puts several rotators that share a curve out of
        // phase.
        durationTimer = Random.Range(0f, curveDuration);
    }
}
