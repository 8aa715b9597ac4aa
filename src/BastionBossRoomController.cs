/*
 * Plays a scripted ending instead of a fight. Once the exit pod is active and the player comes
 * within 5 units of it, a coroutine moves the camera, plays the boss feedback and two animations
 * on fixed timers, then shows the logo screen and finishes the run.
 */
using System.Collections;
using Dorradex.Managers;
using MoreMountains.Feedbacks;
using UnityEngine;

public class BastionBossRoomController : BossRoomController {
    bool cutsceneStarted;

    [Header("MINIBOSS BASTION")]
    [SerializeField]
    Animator cinematicBoss;

    [SerializeField]
    MMFeedbacks bossAnimation;

    [SerializeField]
    Transform cameraWaypoint;

    void Update() {
        if (exitPod.activeInHierarchy && !cutsceneStarted && Vector3.Distance(player.GetPosition(), exitPod.transform.position) < 5) {
            StartCoroutine(PlayCinematic());
            // The flag is set in the same frame the coroutine starts, so later Update calls cannot
            // launch the cinematic a second time.
            cutsceneStarted = true;
        }
    }

    public IEnumerator PlayCinematic() {

        eventBus.Publish<OnCutsceneStarted>(new OnCutsceneStarted());
        RunManager.Instance.GetLevelCamera().SetNewWaypoint(cameraWaypoint, .5f);

        bossAnimation.PlayFeedbacks();
        yield return new WaitForSeconds(1.45f);

        cinematicBoss.gameObject.SetActive(true);
        cinematicBoss.Play("CinematicSpawn");
        yield return new WaitForSeconds(6f);
        
        cinematicBoss.Play("CinematicHit");
        yield return new WaitForSeconds(.75f);

        RunManager.Instance.GetUIManager().GetDeathUI().EnableLogoScreen();
        RunManager.Instance.FinishRun(false, null);
    }
}
