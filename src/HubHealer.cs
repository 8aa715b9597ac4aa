/*
 * Hub station that, when used, plays a heal animation inside a cutscene, restores a percentage of
 * the active player's max health and then switches itself off. The percentage starts at 10 and is
 * raised in Start by the hub-healer value from the progression unlocks.
 */
using System.Collections;
using Dorradex.Managers;
using UnityEngine;

[System.Serializable]
public class HubHealer : InteractiveObject
{
    [SerializeField] private ParticleSystem healPs;

    private float healthToRecoverPerc = 10f;

    protected override void Start()
    {
        base.Start();
        healthToRecoverPerc += AppController.Instance.GetProgressionManager().GetUnlocks().GetHubHealer();
    }

    protected override void Interact()
    {
        base.Interact();
        StartCoroutine(StartHealingAnimation());
    }

    private IEnumerator StartHealingAnimation()
    {
        AppController.Instance.GetEventManager().Publish(new OnCutsceneStarted());
        GetComponent<Animator>().Play("Heal", -1, 0f);

        yield return new WaitForSeconds(0.4f);

        healPs.Play();
        // Heals max health times the percentage: a max of 200 at 15 percent gives 30 points, which
        // Heal then truncates and caps at the missing health.
        RunManager.Instance.GetActivePlayer().Heal(RunManager.Instance.GetActivePlayer().GetMaxHealth() * healthToRecoverPerc * 0.01f);

        yield return new WaitForSeconds(2.5f);

        DisableInteractiveObject();
        AppController.Instance.GetEventManager().Publish(new OnCutsceneFinished());
    }
}
