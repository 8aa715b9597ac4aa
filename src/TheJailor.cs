using Dorradex.Managers;
using UnityEngine;

/// <summary>
/// Jailor of the W1 quest 04 room: asleep until the jailed fisherman's answer wakes him; the answer
/// that challenges him starts the room's fight to free the fisherman.
/// </summary>
public class TheJailor : InteractiveDialog
{
    [Header("JAILOR")]
    [SerializeField] private W1Quest04RoomController room;
    [SerializeField] private string answerForFight;

    protected override void Start()
    {
        base.Start();
        DisableInteraction();
    }

    public void ActivateDialogInteraction(bool newState)
    {
        if (newState)
        {
            EnableInteraction();
            return;
        }

        DisableInteraction();
    }

    protected override void OnAnswerChosen(OnAnswerChosen eventData)
    {
        // The room's cutscene turns this dialog off once the screen is black, and the end of the
        // dialog must not turn it back on.
        if (eventData.Answer.answerKey == answerForFight)
        {
            interactableAfterDialog = false;
            room.StartFishermanFight();
        }
    }
}
