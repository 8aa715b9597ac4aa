using UnityEngine;

/// <summary>
/// Hub menu camera: glides to the waypoint of the selected carousel entry and turns to match it.
/// </summary>
public class LabCamera : MonoBehaviour
{
    [SerializeField] private float speed = 4f;

    private Transform waypoint;

    private void LateUpdate()
    {
        if (waypoint == null)
        {
            return;
        }
        // Unscaled, so the carousel still moves while the hub pause menu has time stopped.
        float t = Mathf.Clamp01(speed * Time.unscaledDeltaTime);
        transform.position = Vector3.Lerp(transform.position, waypoint.position, t);
        transform.rotation = Quaternion.Slerp(transform.rotation, waypoint.rotation, t);
    }

    public void SetNewWaypoint(Transform newWaypoint)
    {
        waypoint = newWaypoint;
    }
}
