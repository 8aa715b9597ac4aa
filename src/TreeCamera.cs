using UnityEngine;

/// <summary>
/// Tree map camera: keeps the player's cursor on the map framed with an offset, gliding after it
/// while the map is shown.
/// </summary>
public class TreeCamera : MonoBehaviour
{
    [SerializeField] private Camera cam;
    [SerializeField] private Transform playerCursor;
    [SerializeField] private Vector3 offset;
    [SerializeField] private float followSpeed = 5f;

    private void LateUpdate()
    {
        // The map opens and closes behind a fade at time scale 1, but menus may freeze time, so the
        // glide uses unscaled time.
        if (cam.enabled)
        {
            transform.position = Vector3.Lerp(transform.position, playerCursor.position + offset, Mathf.Clamp01(followSpeed * Time.unscaledDeltaTime));
        }
    }

    /// <summary>
    /// Snaps onto the cursor, which the tree map has just placed on the current node.
    /// </summary>
    public void MoveCameraToCurrentNode()
    {
        transform.position = playerCursor.position + offset;
    }

    public void Activate()
    {
        SetCameraEnabled(true);
        MoveCameraToCurrentNode();
    }

    public void Deactivate()
    {
        SetCameraEnabled(false);
    }

    private void SetCameraEnabled(bool state)
    {
        cam.enabled = state;
    }
}
