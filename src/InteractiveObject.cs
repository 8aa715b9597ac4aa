/*
 * Base for anything the player can use in a level, with a trigger volume deciding proximity. While
 * the active player stays inside an enabled trigger, the object highlights itself, shows its
 * message and can move the camera to a waypoint. It then waits for the Game map's Interact action,
 * or interacts at once when isTrigger is set. Interact by default switches interaction off, so
 * each object fires once until EnableInteraction re-arms it. The input subscription is dropped and
 * restored as the active map leaves and returns to Game.
 */
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Collider))]
public class InteractiveObject : MonoBehaviour
{
    protected IEventBus eventBus;
    protected bool canInteract;
    /// <summary>
    /// Tracks whether InteractButton is attached to the Interact action, so map switches never add
    /// or remove it twice.
    /// </summary>
    private bool suscribedToInput;

    [Header("INTERACTIVE OBJECT")]
    [SerializeField] protected string messageKey = "interaction_base";
    [SerializeField] protected bool isTrigger;

    [Header("CAMERA")]
    [SerializeField] protected bool changeCamera;
    [SerializeField] protected float cameraSpeed = 4f;

    [Header("REFERENCES")]
    [SerializeField] protected GameObject highlightRoot;
    [SerializeField] protected Collider trigger;
    [SerializeField] protected GameObject interactionRay;
    [SerializeField] protected Transform cameraWaypoint;

    protected virtual void Start()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnInputMapSwitched>(OnInputMapSwitched);

        AppController.Instance.GetInputManager().GetInputMap("Game").FindAction("Interact").performed += InteractButton;
        suscribedToInput = true;
    }

    protected virtual void OnDestroy()
    {
        // Both guards cover teardown order: eventBus is null if Start never ran, and AppController
        // may already be gone.
        if (eventBus != null)
        {
            eventBus.Unsubscribe<OnInputMapSwitched>(OnInputMapSwitched);
        }

        if (AppController.Instance != null)
        {
            AppController.Instance.GetInputManager().GetInputMap("Game").FindAction("Interact").performed -= InteractButton;
        }
    }

    protected virtual void OnDisable()
    {
    }

    protected void InteractButton(InputAction.CallbackContext obj)
    {
        if (canInteract && obj.performed)
        {
            Interact();
        }
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
    }

    protected virtual void OnTriggerStay(Collider other)
    {
        // Stay rather than Enter lets an object re-enabled while the player is already inside
        // become usable; the !canInteract check stops this from repeating every physics step.
        if (trigger.enabled && other.gameObject == RunManager.Instance.GetActivePlayer().gameObject && !canInteract)
        {
            SetCanInteract(true);

            if (changeCamera)
            {
                RunManager.Instance.GetLevelCamera().SetNewWaypoint(cameraWaypoint, cameraSpeed);
            }

            // isTrigger objects interact as soon as the player is inside, with no button press.
            if (isTrigger)
            {
                Interact();
            }
        }
    }

    protected virtual void OnTriggerExit(Collider other)
    {
        if (trigger.enabled && other.gameObject == RunManager.Instance.GetActivePlayer().gameObject)
        {
            SetCanInteract(false);

            if (changeCamera)
            {
                RunManager.Instance.GetLevelCamera().SetCameraType(CameraMode.Follow);
            }
        }
    }

    protected void SetCanInteract(bool state)
    {
        // The early return keeps the message and highlight from being re-sent when the state is
        // unchanged.
        if (canInteract == state)
            return;

        canInteract = state;

        // An empty messageKey suppresses the on-screen prompt but still toggles the highlight.
        if (messageKey != "")
        {
            RunManager.Instance.GetUIManager().GetPopUpsUI().SetInteractionMessage(state, messageKey);
        }

        HighlightObjects(canInteract);
    }

    protected virtual void EnableInteraction()
    {
        if (trigger != null)
        {
            trigger.enabled = true;
        }

        if (interactionRay != null)
        {
            interactionRay.SetActive(true);
        }

        // Only the trigger and ray are re-armed here; canInteract stays false until the next
        // OnTriggerStay with the player, which then shows the prompt.
        SetCanInteract(false);
    }

    protected void DisableInteraction()
    {
        if (trigger != null)
        {
            trigger.enabled = false;
        }

        if (interactionRay != null)
        {
            interactionRay.SetActive(false);
        }

        SetCanInteract(false);
    }

    public void EnableInteractiveObject()
    {
        EnableInteraction();
    }

    public void DisableInteractiveObject()
    {
        DisableInteraction();
        // Unlike DisableInteraction, this public version also returns the camera to follow mode in
        // case the object moved it to its waypoint.
        RunManager.Instance.GetLevelCamera().SetCameraType(CameraMode.Follow);
    }

    protected void HighlightObjects(bool newState)
    {
        if (!highlightRoot)
            return;

        // Highlighting moves each direct child of highlightRoot between the Outlines and
        // Interactables layers; deeper descendants keep their layer.
        string layerName = newState ? "Outlines" : "Interactables";

        for (int i = 0; i < highlightRoot.transform.childCount; i++)
        {
            highlightRoot.transform.GetChild(i).gameObject.layer = LayerMask.NameToLayer(layerName);
        }
    }

    public virtual void Accept(bool state)
    {
    }

    /// <summary>
    /// Subclasses call base.Interact() first so the object is disabled before their own sequence
    /// runs.
    /// </summary>
    protected virtual void Interact()
    {
        DisableInteraction();
    }

    private void OnInputMapSwitched(OnInputMapSwitched eventData)
    {
        if (eventData.NewInputMap == "Game")
        {
            if (!suscribedToInput)
            {
                AppController.Instance.GetInputManager().GetInputMap("Game").FindAction("Interact").performed += InteractButton;
                suscribedToInput = true;
            }
        }
        else if (suscribedToInput)
        {
            AppController.Instance.GetInputManager().GetInputMap("Game").FindAction("Interact").performed -= InteractButton;
            suscribedToInput = false;
        }
    }

    public Transform GetWaypoint()
    {
        return cameraWaypoint;
    }
}
