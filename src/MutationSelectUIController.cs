/*
 * Fills the mutation choice cards in list order and hides them all again. Each
 * CreateMutationChoice shows the panel and initializes the next free card; DesinitializeChoices
 * hides the panel, resets the counter and clears every card.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Dorradex.Managers;

public class MutationSelectUIController : MonoBehaviour
{
    [SerializeField]
    private List<MutationChoice> mutationChoices = null;
    CanvasGroup canvasGroup;
    int choicesCreated = 0;

    private void Awake() {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void CreateMutationChoice(DnaPiece piece) {
        AppController.Instance.FadeScreen(canvasGroup, 1f, 0f, 0f, true);
        // choicesCreated counts cards filled since the last reset, so at most
        // mutationChoices.Count calls fit between resets.
        mutationChoices[choicesCreated].InitializeMutationChoice(piece);
        choicesCreated++;
    }

    public void DesinitializeChoices() {
        AppController.Instance.FadeScreen(canvasGroup, 0f, 0f, 0f, true);
        choicesCreated = 0;
        foreach(MutationChoice choice in mutationChoices) {
            choice.Desinitialize();
        }
    }
}
