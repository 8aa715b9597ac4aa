/*
 * Adds a secondary motion on top of a ProjectileBehaviour's flight. Each frame it samples
 * intensityCurve across a repeating curveDuration cycle and, scaled by the projectile's speed,
 * either translates along axis in local space or rotates around center. It stops once the
 * projectile's source differs from its initial one.
 */
using UnityEngine;

public class ProjectileAdditionalMovement : MonoBehaviour
{
    [SerializeField] private bool loop; // must be the same as additional movement of projectile
    [SerializeField] private AdditionalMovement additionalMovement;
    [SerializeField] private Vector3 axis;
    [SerializeField] private AnimationCurve intensityCurve;
    [SerializeField] private float speedMult = 1.0f;
    [SerializeField] private float curveDuration = 1.0f;

    private int direction;
    private Vector3 center;

    private float durationTimer;

    private ProjectileBehaviour owner;
    private float intensity;

    private void Awake()
    {
        owner = GetComponent<ProjectileBehaviour>();
    }

    private void OnEnable()
    {
        // center goes back to the world origin on every enable, so SetCenter has to be called
        // after activation.
        center = Vector3.zero;
        direction = 1;
        durationTimer = 0.0f;
        intensity = 1.0f;
    }

    private void Update()
    {
        if (!gameObject.activeInHierarchy || owner.GetInitialSource() != owner.GetSource())
        {
            return;
        }

        durationTimer += Time.deltaTime;

        // With loop and curveDuration 1, direction is +1 for the first 0.5 s and -1 after, then +1
        // again when the cycle restarts. Resetting before sampling keeps the curve input between 0
        // and 1.
        if (durationTimer > curveDuration * 0.5f && loop)
        {
            if (direction == 1)
            {
                direction *= -1;
            }
        }
        if (durationTimer > curveDuration)
        {
            if (loop)
            {
                if (direction == -1)
                {
                    direction *= -1;
                }
            }
            durationTimer = 0.0f;
        }

        intensity = intensityCurve.Evaluate(durationTimer / curveDuration);

        // For example, speed 10, speedMult 1, intensity 0.5 and a 0.02 s frame move 0.1 units or
        // turn 0.1 degrees.
        float finalSpeed = owner.GetSpeed() * speedMult * intensity * Time.deltaTime;

        switch (additionalMovement)
        {
            case AdditionalMovement.Translation:
                transform.Translate(direction * finalSpeed * axis);
                break;

            case AdditionalMovement.Rotation:
                transform.RotateAround(center, axis, direction * finalSpeed);
                break;
        }
    }

    public void SetCenter(Vector3 newCenter)
    {
        center = newCenter;
    }

    public void SetDuration(float newDuration)
    {
        curveDuration = newDuration;
    }

    public AdditionalMovement GetMovementType()
    {
        return additionalMovement;
    }
}
