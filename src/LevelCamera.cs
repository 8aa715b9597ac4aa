using UnityEngine;

/// <summary>
/// Run camera rig: follows its target with an offset each LateUpdate, or glides to a waypoint during
/// cutscenes; the child camera's field of view carries the zoom.
/// </summary>
public class LevelCamera : MonoBehaviour
{
    [SerializeField] private Camera cam;
    [SerializeField] private FreeCam freeCam;
    [SerializeField] private Transform followTarget;
    [SerializeField] private Vector3 baseOffset;
    [SerializeField] private float followSpeed = 8f;

    private CameraMode mode = CameraMode.Follow;
    private Transform waypoint;
    private float waypointSpeed;
    private Vector3 extraOffset;
    private bool pictureMode;

    private float zoom = 60f;
    private float zoomTarget = 60f;
    private float zoomSpeed;

    private void LateUpdate()
    {
        // In picture mode the free camera moves on its own and the rig holds still.
        if (pictureMode)
        {
            return;
        }

        if (waypoint != null)
        {
            transform.position = Vector3.Lerp(transform.position, waypoint.position + baseOffset + extraOffset, Mathf.Clamp01(waypointSpeed * Time.deltaTime));
        }
        else if (mode == CameraMode.Follow && followTarget != null)
        {
            transform.position = Vector3.Lerp(transform.position, followTarget.position + baseOffset + extraOffset, Mathf.Clamp01(followSpeed * Time.deltaTime));
        }

        // The zoom runs on unscaled time, since the DNA table that zooms may freeze time.
        if (zoom != zoomTarget)
        {
            zoom = Mathf.MoveTowards(zoom, zoomTarget, zoomSpeed * Time.unscaledDeltaTime);
            cam.fieldOfView = zoom;
        }
    }

    public void SetFollowTarget(Transform target)
    {
        followTarget = target;
    }

    /// <summary>
    /// Leaves the follow target and glides to the waypoint; speed is the lerp rate per second.
    /// </summary>
    public void SetNewWaypoint(Transform newWaypoint, float speed)
    {
        waypoint = newWaypoint;
        waypointSpeed = speed;
    }

    /// <summary>
    /// Drops any waypoint so the rig goes back to the chosen mode.
    /// </summary>
    public void SetCameraType(CameraMode newMode)
    {
        mode = newMode;
        waypoint = null;
    }

    public void IncreaseFollowOffset(Vector3 increment)
    {
        extraOffset += increment;
    }

    public void ResetCameraOffset()
    {
        extraOffset = Vector3.zero;
    }

    /// <summary>
    /// Jumps the field of view to start, then eases it to target at speed degrees per second.
    /// </summary>
    public void Zoom(float start, float target, float speed)
    {
        zoom = start;
        zoomTarget = target;
        zoomSpeed = speed;
        cam.fieldOfView = zoom;
    }

    public void Activate()
    {
        SetCameraEnabled(true);
    }

    public void Deactivate()
    {
        SetCameraEnabled(false);
    }

    /// <summary>
    /// Picture mode hands the view to the free camera; leaving it puts that camera back on the rig.
    /// </summary>
    public void SetPictureMode(bool state)
    {
        pictureMode = state;
        freeCam.enabled = state;
        if (!state)
        {
            freeCam.transform.localPosition = freeCam.originPos;
            freeCam.transform.localRotation = freeCam.originRot;
        }
    }

    private void SetCameraEnabled(bool state)
    {
        cam.enabled = state;
    }
}
