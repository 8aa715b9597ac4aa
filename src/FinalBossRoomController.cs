/*
 * Replaces the reward step after the final boss. It plays the kill feedback, stops all songs,
 * waits 0.45 seconds, then shows the logo screen and ends the run.
 */
using System.Collections;
using Dorradex.Managers;
using UnityEngine;

public class FinalBossRoomController : BossRoomController {
    protected override IEnumerator EndBossBattleCutscene() {
        RunManager.Instance.GetEffectManager().PlayFeedbackByName("FinalBossKill");
        StartCoroutine(AppController.Instance.GetSoundtrackManager().StopAllSongs(0f));
        yield return new WaitForSeconds(0.45f);

        RunManager.Instance.GetUIManager().GetDeathUI().EnableLogoScreen();
        RunManager.Instance.FinishRun(false, null);
        yield return null;
    }
}
