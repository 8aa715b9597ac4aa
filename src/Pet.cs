/*
 * Interactive pet that serves as the room exit. Using it either completes the world, when the tree
 * map reports the last room, or opens the tree camera. It then publishes OnRoomFinished for the
 * active room. Each time the object is enabled, it re-arms interaction and can show its mesh
 * playing Idle.
 */
using Dorradex.Managers;
using UnityEngine;

public class Pet : InteractiveObject
{
    public enum PetInitialAnimation
    {
        None,
        Idle
    }

    [Header("PET SPECIFICS")]
    [SerializeField] private GameObject mesh;
    [SerializeField] private PetInitialAnimation initialAnimation;

    private Animator animator;

    private void Awake()
    {
        animator = mesh.GetComponent<Animator>();
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Interact()
    {
        // Interact is overridden without calling the base, so interaction is instead switched off
        // at the end of ExitRoom.
        ExitRoom();
    }

    private void ExitRoom()
    {
        if (RunManager.Instance.GetTreeMapManager().IsPlayerInLastRoom())
        {
            RunManager.Instance.CompleteWorld();
        }
        else
        {
            RunManager.Instance.EnableTreeCamera(true);
        }

        AppController.Instance.GetEventManager().Publish(new OnRoomFinished(WorldManager.Instance.GetActiveRoom()));
        DisableInteraction();
    }

    private void OnEnable()
    {
        // OnEnable first runs right after Awake and before Start, so this also performs the
        // initial arming.
        EnableInteraction();

        if (initialAnimation != PetInitialAnimation.None)
        {
            mesh.SetActive(true);

            if (initialAnimation == PetInitialAnimation.Idle)
            {
                animator.Play("Idle");
            }
        }
    }
}
