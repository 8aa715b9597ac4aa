/*
 * One-shot volume: the first collider on the Player layer deactivates it and publishes an
 * OnCutsceneTriggered event carrying its box collider.
 */
using Dorradex.Managers;
using UnityEngine;

public class CutsceneTrigger : MonoBehaviour
{
    private BoxCollider trigger;

    private void Awake()
    {
        trigger = GetComponent<BoxCollider>();
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            // Deactivating before publishing keeps the volume from firing a second time.
            trigger.gameObject.SetActive(false);
            AppController.Instance.GetEventManager().Publish(new OnCutsceneTriggered(trigger));
        }
    }
}
