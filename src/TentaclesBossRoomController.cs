/*
 * Extends the boss intro: it sinks the hallway and, 1.5 seconds in, shows each tentacle 0.1
 * seconds apart while the base cutscene runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TentaclesBossRoomController : BossRoomController {
    [SerializeField]
    List<GameObject> tentacles;

    [SerializeField]
    SinkingIslands hallway;

    protected override IEnumerator StartBossBattleCutscene() {
        StartCoroutine(ShowTentacles());
        hallway.Sink();

        // Returns the base enumerator instead of yielding it, so the caller's StartCoroutine runs
        // the base cutscene.
        return base.StartBossBattleCutscene();
    }

    IEnumerator ShowTentacles() {
        yield return new WaitForSeconds(1.5f);
        foreach (var girasolTentacle in tentacles) {
            girasolTentacle.SetActive(true);
            yield return new WaitForSeconds(.1f);
        }
    }
}
