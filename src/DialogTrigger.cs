/*
 * Starts a dialog from a serialized list of sentences, either when a collider on the Player layer
 * enters this trigger while useTrigger is set, or when TriggerDialog is called directly.
 */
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
        if (useTrigger && other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            TriggerDialog();
        }
    }

    public void TriggerDialog()
    {

        // The sentences play as a one-block dialog; starting it publishes OnDialogTriggered.
        DialogSO sentences = ScriptableObject.CreateInstance<DialogSO>();
        // Each call creates a new DialogSO whose single block holds a new list of these sentences,
        // so block 0 is the only block the dialog can reach.
        sentences.dialogBlocks = new List<DialogBlock> { new DialogBlock { dialogElements = new List<DialogElement>(GetDialog()) } };
        RunManager.Instance.GetUIManager().GetDialogUI().StartDialog(sentences);

        // With autoDelete set, the trigger destroys itself after starting the dialog, so it fires
        // only once.
        if (autoDelete)
        {
            Destroy(gameObject); 
        }
    }

    public List<Sentence> GetDialog()
    {
        return dialog;
    }
}
