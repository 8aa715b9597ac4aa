/*
 * When the player interacts, runs a short transition: it announces a cutscene on the event bus and
 * fades to black. While the screen is dark it closes the arena door, then it fades back in, starts
 * the battle and deactivates itself.
 */
using System.Collections;
using Dorradex.Managers;
using UnityEngine;

public class ArenaStartInteractive : InteractiveObject
{
    [Header("ARENA COMBAT START")]
    [SerializeField] private ArenaRoomController arena;

    protected override void Interact()
    {
        base.Interact();
        StartCoroutine(StartArena());
    }

    private IEnumerator StartArena()
    {
        eventBus.Publish(new OnCutsceneStarted());

        AppController.Instance.FadeToBlack(1f, 0f);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.2f);

        arena.ActivateDoor(true);
        // Interact has already disabled the trigger, so hiding the highlight and the ray as well
        // leaves no prompt visible once the screen fades back in.
        highlightRoot.SetActive(false);
        interactionRay.SetActive(false);

        AppController.Instance.FadeToBlack(0f, 0f);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 1f);

        arena.StartBattle();
        eventBus.Publish(new OnCutsceneFinished());
        gameObject.SetActive(false);
    }
}
