/*
 * Drives a follow camera that eases toward the active player plus an offset and a look-ahead taken
 * from the mouse or aim stick. It layers event-driven shake, field-of-view kicks and a blood
 * overlay on top. FixedUpdate handles following, zoom and overlay fade, while LateUpdate applies
 * shake and scripted transitions after the frame's other updates. Event handlers only set shared
 * state (shake duration and force, zoom values, overlay alpha), and these loops then consume it.
 */
using UnityEngine;
using Dorradex.Managers;

public class PlayerCamera : MonoBehaviour
{
    [SerializeField] private Camera playerCamera = null;
    [SerializeField] private Vector3 offsetPlayerCamera;
    /// <summary>
    /// Divisors that turn screen-pixel offsets into world units for the look-ahead; larger values
    /// give a smaller lean.
    /// </summary>
    [SerializeField] private float smoothRatioX = 250f;
    [SerializeField] private float smoothRatioY = 150f;
    /// <summary>
    /// Half-width in pixels of the dead zone around the screen centre, inside which the mouse adds
    /// no look-ahead.
    /// </summary>
    [SerializeField] private float radiusCamMovement;
    /// <summary>
    /// Lerp fraction per fixed step: each step closes this share of the remaining distance to the
    /// follow target.
    /// </summary>
    [SerializeField] private float smoothness = 0.05f;

    private float tempVolume = 0.7f;
    private bool isShaking = false;
    private float shakeDuration = 0f;
    private float shakeAmount = 0f;
    [SerializeField] private float decreaseFactor;

    private bool followingPlayer = true;

    private IEventBus eventBus;
    private Vector3 cameraMovement;

    private float fieldOfView;
    private float currenFieldOfView;
    private float zoomSpeed;

    private bool isTransitioning = false;
    private Vector3 startTransitionPos;
    private Vector3 endTransitionPos;
    private float transitionTime;

    public CanvasGroup bloodFeedback;

    /// <summary>
    /// Each subscription here has a matching Unsubscribe in OnDestroy, so the two lists must be
    /// kept in step.
    /// </summary>
    private void Awake() {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnPlayerHit>(OnPlayerHit);
        eventBus.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventBus.Subscribe<OnEnemyHit>(OnEnemyHit);
        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Subscribe<OnExplosionTriggered>(OnExplosionTriggered);

        fieldOfView = playerCamera.fieldOfView;
        currenFieldOfView = fieldOfView;
        
        // Starts with the slower 0.05 follow and raises it to 0.1 two seconds later through
        // RestoreSmoothness.
        smoothness = 0.05f;
        Invoke("RestoreSmoothness", 2f);
    }

    private void OnDestroy() {
        eventBus.Unsubscribe<OnPlayerHit>(OnPlayerHit);
        eventBus.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventBus.Unsubscribe<OnEnemyHit>(OnEnemyHit);
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Unsubscribe<OnExplosionTriggered>(OnExplosionTriggered);
    }

    private void FixedUpdate() {
        UpdateCameraPosition();
        CameraZoom();
        // Inside FixedUpdate, Time.deltaTime is the fixed step, so the overlay loses 5 alpha per
        // second and fades from 1 to 0 in about 0.2 s.
        if (bloodFeedback.alpha > 0)
        {
            bloodFeedback.alpha -= Time.deltaTime * 5;
        }
    }

    private void LateUpdate() {
        PerformShake();
        PerformTransition();
    }

    private void RestoreSmoothness() {
        smoothness = 0.1f;
    }

    private void OnEnemyDeath(OnEnemyDeath eventData) {
        Shake(0.15f, 0.4f);   
    }

    private void OnEnemyHit(OnEnemyHit eventData) {
        Shake(0.1f, 0.2f);   
    }

    private void OnExplosionTriggered(OnExplosionTriggered eventData) {
        Shake(0.2f, 0.75f);
    }

    private void OnPlayerHit(OnPlayerHit eventData) {
        // Shake takes duration then force, and keeps the larger of these and of any shake already
        // running.
        Shake(0.2f, 0.7f);
        bloodFeedback.alpha = 1f;
    }

    private void OnPlayerParry(OnPlayerParry eventData) {
        Shake(0.1f, 0.35f);
        // Snaps the field of view to 63 and lets CameraZoom step it back toward 60 at 20 degrees
        // per second.
        Zoom(63f, 60f, 20f);
    }

    private void UpdateCameraPosition() {
        // Reset every step, so the look-ahead is zero whenever the player can't move or following
        // is off.
        cameraMovement = Vector3.zero;
        if (RunManager.Instance.GetActivePlayer().CanMove() && followingPlayer) {
            if (AppController.Instance.GetInputManager().UsingController()) {
                Vector2 controllerInput = GetControllerCameraValues(Input.GetAxis("Aim Horizontal"), Input.GetAxis("Aim Vertical"));
                if(controllerInput != Vector2.zero) {
                    // The stick's vertical component fills the x slot and its horizontal
                    // component, negated, fills the z slot; both are remapped to camera axes
                    // below.
                    if(controllerInput.y > 0) {
                        cameraMovement += new Vector3(controllerInput.y * (Screen.width / 2) / smoothRatioX, 0f, 0f);
                    }else if(controllerInput.y < 0) {
                        cameraMovement += new Vector3(controllerInput.y * (Screen.width / 2) / smoothRatioX, 0f, 0f);
                    }

                    if(controllerInput.x > 0) {
                        cameraMovement -= new Vector3(0f, 0f, controllerInput.x * (Screen.height / 2) / smoothRatioY);
                    }else if(controllerInput.x < 0) {
                        cameraMovement -= new Vector3(0f, 0f, controllerInput.x * (Screen.height / 2) / smoothRatioY);
                    }
                }
            }else {
                // Only the distance past the dead zone counts: with a 1920 px screen,
                // radiusCamMovement 100 and the mouse at x 1260, the edge is 1060 and the lean is
                // (1260 - 1060) / 250 = 0.8.
                if(Input.mousePosition.x >= (Screen.width / 2 + radiusCamMovement)) {
                    cameraMovement += new Vector3((Input.mousePosition.x - (Screen.width / 2 + radiusCamMovement)) / smoothRatioX, 0f, 0f);
                }else if(Input.mousePosition.x <= (Screen.width / 2 - radiusCamMovement)) {
                    cameraMovement += new Vector3((Input.mousePosition.x - (Screen.width / 2 - radiusCamMovement)) / smoothRatioX, 0f, 0f);
                }

                if(Input.mousePosition.y >= (Screen.height / 2 + radiusCamMovement)) {
                    cameraMovement += new Vector3(0f, 0f, (Input.mousePosition.y - (Screen.height / 2 + radiusCamMovement)) / smoothRatioY);
                }else if(Input.mousePosition.y <= (Screen.height / 2 - radiusCamMovement)) {
                    cameraMovement += new Vector3(0f, 0f, (Input.mousePosition.y - (Screen.height / 2 - radiusCamMovement)) / smoothRatioY);
                }
            }
            // Reads x as distance along the camera's right and z as distance along its up, then
            // drops y so the lean stays on the ground plane whatever the camera's tilt.
            cameraMovement = playerCamera.transform.up.normalized * cameraMovement.z + playerCamera.transform.right.normalized * cameraMovement.x;
            cameraMovement.y = 0f;
        }
        // With following off, this method leaves the position alone, so PerformTransition's moves
        // are the only ones made to it here.
        if(followingPlayer) {
            transform.position = Vector3.Lerp(transform.position, RunManager.Instance.GetActivePlayer().transform.position + offsetPlayerCamera + cameraMovement, smoothness);
        } 
    }

    private Vector2 GetControllerCameraValues(float x, float y) {
        Vector2 values = Vector2.zero;
        if(x != 0f || y != 0f) {
            Vector2 vector = new Vector2(x, y);
            // Scales any non-zero stick input to unit length, so every tilt gives the full lean:
            // (0.3, 0.4) becomes (0.6, 0.8).
            values = 1f / vector.magnitude * vector;
        }
        return values;
    }

    private void PerformShake() {
        if (isShaking) {
            if (shakeDuration > 0) {
                // A lerp fraction of 1 returns the target, so each frame the camera jumps to a
                // fresh random point within shakeAmount of this object; the force stays constant
                // until the duration runs out.
                playerCamera.transform.position = Vector3.Lerp(transform.position, transform.position + Random.insideUnitSphere * shakeAmount, 1f);
                // decreaseFactor scales how fast the duration drains; at 1, a 0.2 s shake lasts
                // 0.2 s.
                shakeDuration -= Time.deltaTime * decreaseFactor;
            }else {
                shakeDuration = 0f;
                shakeAmount = 0f;
                // Zeroing localPosition returns the camera to its parent's origin once the shake
                // ends.
                playerCamera.transform.localPosition = Vector3.zero;
                isShaking = false;
            }
        }
    }

    public void Shake(float time, float force) {
        // Taking the maximum of each value means a weak shake during a strong one neither shortens
        // nor softens it; for example, a 0.1/0.2 enemy hit during a 0.2/0.75 explosion changes
        // nothing.
        if(shakeDuration < time) {
            shakeDuration = time;
        }
        if(shakeAmount < force) {
            shakeAmount = force;
        }
        isShaking = true;
    }


    /// <summary>
    /// CameraZoom applies start at the next fixed step and then moves toward target by speed
    /// degrees per second.
    /// </summary>
    public void Zoom(float start, float target, float speed) {
        currenFieldOfView = start;
        fieldOfView = target;
        zoomSpeed = speed;
    }

    private void CameraZoom() {
        if(currenFieldOfView > fieldOfView) {
            currenFieldOfView -= Time.deltaTime * zoomSpeed;
        }

        if(currenFieldOfView < fieldOfView) {
            currenFieldOfView += Time.deltaTime * zoomSpeed;
        }

        // Written every fixed step, so any field of view set on the camera elsewhere is
        // overwritten by the tracked value.
        playerCamera.fieldOfView = currenFieldOfView;
    }

    /// <summary>
    /// Starts an eased move from the current position by newVector, which PerformTransition drives
    /// from LateUpdate.
    /// </summary>
    public void AddToCameraPosition(Vector3 newVector) {
        startTransitionPos = transform.position;
        endTransitionPos = transform.position + newVector;
        transitionTime = 0f;
        isTransitioning = true;
    }

    public void PerformTransition() {
        if(isTransitioning) {
            // Dividing by 8 makes the lerp fraction reach 1 after 8 seconds; the position then
            // equals the end and the transition stops.
            transitionTime += Time.deltaTime / 8f;
            transform.position = Vector3.Lerp(startTransitionPos, endTransitionPos, transitionTime);
            if(transform.position == endTransitionPos){
                isTransitioning = false;
            }
        }
    }

    public void SetFollowingPlayer(bool newState) {
        followingPlayer = newState;
    }

    public void SetCameraOffset(Vector3 newOffset) {
        offsetPlayerCamera = newOffset;
    }

    public void SetCameraHeight(float newHeight) {
        // Copies the offset, changes only its height and stores it back, leaving x and z
        // unchanged.
        Vector3 newOffset = offsetPlayerCamera;
        newOffset.y = newHeight;
        offsetPlayerCamera = newOffset;
    }
}
