/*
 * Chooses at Start which form of the Saps character appears, using quest 1 completion, the run's
 * count of completed worlds and the quest item held. When quest 1 is complete, the whole object is
 * hidden. In each known world, the expected count with the required item shows the living Saps. A
 * higher count with the item shows the dead Saps, unless this is the post-fight instance, which is
 * hidden instead. Any other combination hides the object, and worlds other than these three change
 * nothing.
 */
using Dorradex.Managers;
using UnityEngine;

public class Saps : MonoBehaviour
{
    private RunManager run;
    private ProgressionManager progression;
#pragma warning disable 0649

    [SerializeField] private SapsDialogTrigger livingSaps;
    [SerializeField] private InteractiveDialog deadSaps;

    [SerializeField] private bool postFightSaps;

#pragma warning restore 0649

    private void Start()
    {
        run = RunManager.Instance;
        progression = AppController.Instance.GetProgressionManager();

        if (progression.CheckQuestCompleted(1))
        {
            gameObject.SetActive(false);
            return;
        }

        // Example: in FACTORY with PieceOfMeat, 2 completed worlds show the living Saps, 3 show
        // the dead Saps or hide the post-fight one, and 1 hides everything.
        if (run.GetCurrentWorld() == World.FACTORY)
        {
            if(run.GetWorldsCompleted() == 2 && progression.PlayerHasItem(QuestItemType.PieceOfMeat))
            {
                livingSaps.gameObject.SetActive(true);
            }
            else if(run.GetWorldsCompleted() > 2 && progression.PlayerHasItem(QuestItemType.PieceOfMeat))
            {
                if (postFightSaps)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    deadSaps.gameObject.SetActive(true);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        else if(run.GetCurrentWorld() == World.POISON)
        {
            if (run.GetWorldsCompleted() == 1 && progression.PlayerHasItem(QuestItemType.Shell))
            {
                livingSaps.gameObject.SetActive(true);
            }
            else if (run.GetWorldsCompleted() > 1 && progression.PlayerHasItem(QuestItemType.Shell))
            {
                if (postFightSaps)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    deadSaps.gameObject.SetActive(true);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        else if(run.GetCurrentWorld() == World.LASER)
        {
            // LASER needs no item, so any count above 0 goes to the dead or hidden case.
            if (run.GetWorldsCompleted() == 0)
            {
                livingSaps.gameObject.SetActive(true);
            }
            else
            {
                if (postFightSaps)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    deadSaps.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// SapsDialogTrigger reads this to decide whether finishing the dialog gives a reward.
    /// </summary>
    public bool IsPostFightSaps()
    {
        return postFightSaps;
    }
}
