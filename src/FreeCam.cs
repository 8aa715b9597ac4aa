/*
 * Flying debug camera. The keyboard moves it along its own right, forward and up axes or along
 * world up, and the scroll wheel pushes it forward. Holding the right mouse button locks the
 * cursor and turns mouse motion into yaw and pitch. Shift switches both movement and zoom to their
 * fast values. Awake records the starting local pose, which ResetToOrigin restores.
 */
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// A free camera that allows the user to translate along local axes and rotate, including
/// when the game is paused.
/// </summary>

public class FreeCam : MonoBehaviour
{
    public float movementSpeed = 10f;
    public float fastMovementSpeed = 100f;
    public float freeLookSensitivity = 3f;
    public float zoomSensitivity = 10f;
    public float fastZoomSensitivity = 50f;

    private bool looking = false;
    public Vector3 originPos;
    public Quaternion originRot;

    void Awake()
    {
        originPos = transform.localPosition;
        originRot = transform.localRotation;
    }

    void Update()
    {
        bool fastMode = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        // The local shadows the field of the same name, so the field must be read through this.
        // Speeds are in units per real second: at 10 and 0.016 s per frame, a held key moves the
        // camera 0.16 units.
        float movementSpeed = fastMode ? this.fastMovementSpeed : this.movementSpeed;

        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
        {
            transform.position = transform.position + (-transform.right * movementSpeed * Time.unscaledDeltaTime);
        }
        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
        {
            transform.position = transform.position + (transform.right * movementSpeed * Time.unscaledDeltaTime);
        }
        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
        {
            transform.position = transform.position + (transform.forward * movementSpeed * Time.unscaledDeltaTime);
        }
        if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
        {
            transform.position = transform.position + (-transform.forward * movementSpeed * Time.unscaledDeltaTime);
        }
        if (Input.GetKey(KeyCode.Q))
        {
            transform.position = transform.position + (transform.up * movementSpeed * Time.unscaledDeltaTime);
        }
        if (Input.GetKey(KeyCode.E))
        {
            transform.position = transform.position + (-transform.up * movementSpeed * Time.unscaledDeltaTime);
        }

        // R/F and PageUp/PageDown use world up, unlike Q/E, which follow the camera's tilted up
        // axis, so they change height whatever the pitch.
        if (Input.GetKey(KeyCode.R) || Input.GetKey(KeyCode.PageUp))
        {
            transform.position = transform.position + (Vector3.up * movementSpeed * Time.unscaledDeltaTime);
        }
        if (Input.GetKey(KeyCode.F) || Input.GetKey(KeyCode.PageDown))
        {
            transform.position = transform.position + (-Vector3.up * movementSpeed * Time.unscaledDeltaTime);
        }

        if (looking)
        {
            // Yaw comes from localEulerAngles.y and pitch from .x; roll is forced to 0 on every
            // looking frame, which keeps the horizon level.
            float newRotationX = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * freeLookSensitivity;
            float newRotationY = transform.localEulerAngles.x - Input.GetAxis("Mouse Y") * freeLookSensitivity;
            transform.localEulerAngles = new Vector3(newRotationY, newRotationX, 0f);
        }

        float axis = Input.GetAxis("Mouse ScrollWheel");
        if (axis != 0)
        {
            var zoomSensitivity = fastMode ? this.fastZoomSensitivity : this.zoomSensitivity;
            // Zoom is a jump per frame of scroll input and is not multiplied by delta time, so its
            // size depends only on the axis value and the sensitivity.
            transform.position = transform.position + transform.forward * axis * zoomSensitivity;
        }

        if (Input.GetKeyDown(KeyCode.Mouse1))
        {
            StartLooking();
        }
        else if (Input.GetKeyUp(KeyCode.Mouse1))
        {
            StopLooking();
        }
    }

    void OnDisable()
    {
        // Releasing the lock here keeps the cursor from staying hidden and locked if the camera is
        // disabled mid-look.
        StopLooking();
    }
   
    public void StartLooking()
    {
        looking = true;
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    public void StopLooking()
    {
        looking = false;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    public void ResetToOrigin()
    {
        // Restores the local pose, not the world pose, matching what Awake recorded.
        transform.localPosition = originPos;
        transform.localRotation = originRot;
    }
}
