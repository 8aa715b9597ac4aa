/*
 * On interaction, unlocks the configured character in the progression manager. For the two
 * character types handled, it also completes a fixed quest and shows its pop-up. It then hides the
 * weapon mesh and enables the linked interactive object so the player can continue.
 */
using Dorradex.Managers;
using UnityEngine;

public class CharacterUnlock : InteractiveObject
{
    [Header("CHARACTER UNLOCK")]
    [SerializeField] private CharacterType character;
    [SerializeField] private GameObject weaponMesh;
    [SerializeField] private InteractiveObject oogles;

    protected override void Interact()
    {
        base.Interact();

        // Character types without a case skip the quest step and go straight to the unlock below.
        switch (character)
        {
            case CharacterType.Gunslinger:
                AppController.Instance.GetProgressionManager().CompleteQuest(3);
                RunManager.Instance.GetUIManager().GetPopUpsUI().ActivateQuestPopUp(98);
                break;
            case CharacterType.Spark:
                AppController.Instance.GetProgressionManager().CompleteQuest(2);
                RunManager.Instance.GetUIManager().GetPopUpsUI().ActivateQuestPopUp(97);
                break;
        }

        AppController.Instance.GetProgressionManager().UnlockCharacter(character);
        weaponMesh.SetActive(false);
        oogles.EnableInteractiveObject();
    }
}
