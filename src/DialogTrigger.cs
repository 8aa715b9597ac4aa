using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class DialogTrigger : MonoBehaviour
{
    private IEventBus eventBus;
    [SerializeField] private bool useTrigger;
    [SerializeField] private bool autoDelete;
    [SerializeField] private List<Sentence> dialog;

    void Start()
    {
        eventBus = AppController.Instance.GetEventManager();
    }

    void OnTriggerEnter(Collider other)
    {
        // Fires only on colliders in the "Player" layer and only when useTrigger is set;
        // TriggerDialog can still be called directly.
        if (useTrigger && other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            TriggerDialog();
        }
    }

    public void TriggerDialog()
    {

        // The published event carries no dialog; listeners fetch the sentences through GetDialog.
        eventBus.Publish(new OnDialogTriggered());

        if (autoDelete)
        {
            // With autoDelete the trigger is destroyed after one use, so entering the area again
            // does nothing.
            Destroy(gameObject); 
        }
    }

    public List<Sentence> GetDialog()
    {
        return dialog;
    }
}
