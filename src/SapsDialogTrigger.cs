/*
 * Dialog for the living Saps. When its own dialog ends, it runs a short cutscene: fade out, hide
 * the mesh's parent, fade back in. Only for the post-fight Saps, it then gives a reward that
 * depends on the world. The reward from LASER (Shell) and from POISON (PieceOfMeat) is the item
 * that Saps needs in the next world. In FACTORY it completes quest 1, which hides Saps from then
 * on. Last, it deactivates itself and announces the end of the cutscene.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SapsDialogTrigger : InteractiveDialog
{
    [SerializeField] private GameObject mesh;

    private RunManager run;
    private ProgressionManager progression;

    private Saps owner;

    private void Awake()
    {
        run = RunManager.Instance;
        progression = AppController.Instance.GetProgressionManager();

        // Needs a Saps component on the parent; owner is read after the cutscene.
        owner = transform.parent.GetComponent<Saps>();
    }

    protected override void OnDialogFinished(OnDialogFinished eventData)
    {
        // The base runs first, resetting the animation and the interaction state before the
        // cutscene starts.
        base.OnDialogFinished(eventData);

        if (dialog == eventData.Dialog)
        {
            StartCoroutine(OnDialogFinishedCoroutine(eventData));
        }
    }

    private IEnumerator OnDialogFinishedCoroutine(OnDialogFinished eventData)
    {
        eventBus.Publish(new OnCutsceneStarted());

        AppController.Instance.FadeToBlack(1, 0);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.25f);

        mesh.transform.parent.gameObject.SetActive(false);

        AppController.Instance.FadeToBlack(0, 0);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.1f);


        // The reward depends only on the owner's post-fight flag and the current world.
        if (eventData.Dialog == dialog && owner.IsPostFightSaps())
        {
            if (run.GetCurrentWorld() == World.LASER)
            {
                progression.AddQuestItem(QuestItemType.Shell);
            }
            else if (run.GetCurrentWorld() == World.POISON)
            {
                progression.AddQuestItem(QuestItemType.PieceOfMeat);
            }
            else if (run.GetCurrentWorld() == World.FACTORY)
            {
                AppController.Instance.GetProgressionManager().CompleteQuest(1);
                RunManager.Instance.GetUIManager().GetPopUpsUI().ActivateQuestPopUp(96);
                AppController.Instance.GetProgressionManager().UnlockCharacter(CharacterType.Slasher);
            }
        }

        gameObject.SetActive(false);
        eventBus.Publish(new OnCutsceneFinished());
    }
}
