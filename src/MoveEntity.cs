/*
 * Player-style movement driven by input. Each frame, when allowed, it reads the Hub map's Movement
 * action and, when a mouse is in use, raycasts the cursor onto the Mouse Raycast layer for an aim
 * point. FixedUpdate writes the resulting direction into the Rigidbody velocity. LateUpdate sets
 * the isMoving animator flag and turns the rotation root toward the direction of travel.
 */
using Dorradex.Managers;
using UnityEngine;

public class MoveEntity : MonoBehaviour
{
    private InputManager inputManager;
    private Rigidbody rb;
    private Animator anim;
    private Vector3 movement;
    protected Vector3 target;
    private bool canMove = true;

    [Header("STATS")]
    [SerializeField] private float speed;
    [SerializeField] private GameObject mesh;
    [SerializeField] private GameObject rotationRoot;

    private void Awake()
    {
        inputManager = AppController.Instance.GetInputManager();
        rb = GetComponent<Rigidbody>();
        anim = mesh.GetComponent<Animator>();
    }

    private void Update()
    {
        // When canMove is false, the last movement keeps being applied in FixedUpdate until
        // StopMovement clears it.
        if (canMove)
        {
            UpdateAimPosition();
            CheckInput();
        }
    }

    private void FixedUpdate()
    {
        ApplyMovement();
    }

    private void LateUpdate()
    {
        UpdateAnimatorValues();
        BodyAim();
    }

    private void UpdateMovement(float x, float z)
    {
        // Non-zero input is scaled to unit length, so diagonals are no faster and any tilt moves
        // at full speed: (1, 1) becomes about (0.71, 0.71). Zero input is left alone to avoid
        // dividing by zero.
        if (x != 0f || z != 0f)
        {
            Vector2 input = new Vector2(x, z);
            Vector2 normalized = (1f / input.magnitude) * input;
            x = normalized.x;
            z = normalized.y;
        }

        // Forward comes from the camera's up vector, mapping stick-forward onto the screen's
        // upward direction; the y part is ignored by ApplyMovement and zeroed in BodyAim.
        movement = Camera.main.transform.up.normalized * z + Camera.main.transform.right.normalized * x;
    }

    protected virtual void ApplyMovement()
    {
        // Vertical velocity is forced to zero every physics step, so gravity has no effect on this
        // body.
        rb.velocity = new Vector3(movement.x * speed, 0f, movement.z * speed);
    }

    private void UpdateAimPosition()
    {
        if (!AppController.Instance.GetInputManager().UsingController())
        {
            // When the ray hits nothing, hit keeps its default values, so target is set to
            // Vector3.zero.
            Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 100f, LayerMask.GetMask("Mouse Raycast"));
            target = new Vector3(hit.point.x, hit.point.y, hit.point.z);
        }
    }

    private void UpdateAnimatorValues()
    {
        if (anim.gameObject.activeSelf)
        {
            anim.SetBool("isMoving", movement != Vector3.zero);
        }
    }

    private void CheckInput()
    {
        Vector2 input = inputManager.GetInputMap("Hub").FindAction("Movement").ReadValue<Vector2>();
        UpdateMovement(input.x, input.y);
    }

    private void BodyAim()
    {
        // Flattening y keeps LookRotation level, so the body only turns around the vertical axis.
        movement.y = 0f;
        if (movement != Vector3.zero)
        {
            // Lerping by 10 × deltaTime closes a fixed share of the remaining angle each frame,
            // about 16 percent at 60 fps.
            rotationRoot.transform.rotation = Quaternion.Lerp(rotationRoot.transform.rotation, Quaternion.LookRotation(movement), 10f * Time.deltaTime);
        }
    }

    /// <summary>
    /// Only the current direction is cleared; while canMove is true, the next Update reads input
    /// again.
    /// </summary>
    public void StopMovement()
    {
        movement = Vector3.zero;
    }

    public void CanMove(bool newState)
    {
        canMove = newState;
    }
}
