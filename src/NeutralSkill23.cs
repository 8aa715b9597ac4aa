/*
 * Drops a decoy at the player when they are hit and makes it the enemies' target for currDuration
 * seconds, then hands targeting back to the player. Only one decoy object exists, and a hit while
 * it is active does nothing.
 */
using System.Collections;

using Dorradex.Managers;

using UnityEngine;

public class NeutralSkill23 : Skill
{
    private float initDuration;
    private float durationInc;

    private float currDuration;

    private GameObject decoy;

    [SerializeField]
    private GameObject decoyPrefab;

    private void Start()
    {
        initDuration = skillData.variables[0];
        durationInc = skillData.variables[1];

        decoy =
            Instantiate(decoyPrefab, playerRoot);

        decoy.SetActive(false);

        eventManager.Subscribe<OnPlayerHit>(OnPlayerHit);
    }

    private void OnPlayerHit(OnPlayerHit eventData)
    {
        // A new decoy timer starts only after the previous one has hidden the decoy.
        if (!decoy.activeInHierarchy)
        {
            decoy.SetActive(true);
            decoy.transform.position = player.GetPosition();
            RunManager.Instance.SetEnemyTarget(decoy);

            StartCoroutine(DisableDecoy());
        }           
    }

    private IEnumerator DisableDecoy()
    {
        // The duration is read when the decoy is placed, so a piece change while it is out does
        // not alter this wait.
        yield return new WaitForSeconds(currDuration);

        decoy.SetActive(false);
        // Enemy targeting returns to the player at the same moment the decoy is hidden.
        RunManager.Instance.SetEnemyTarget(player.gameObject);
    }

    protected override void UpdateSkillStackValues()
    {
        currDuration =
            initDuration +
            ((GetPieces().Count - 1) * durationInc);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        StopAllCoroutines();

        eventManager.Unsubscribe<OnPlayerHit>(OnPlayerHit);
    }
}
