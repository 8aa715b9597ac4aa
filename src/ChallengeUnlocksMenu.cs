/*
 * Drives a challenge screen with four character tabs. Enabling the screen reinitializes every
 * ChallengeUnlock under each challenge root, resets the view to the eradicator tab, marks each
 * character button unlocked or locked from the progression manager, and, for controller users,
 * selects the first element. The four Activate methods switch tabs by fading their own canvas
 * group toward 1 and the other three toward 0 through AppController, so only one tab's challenges
 * show at a time.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class ChallengeUnlocksMenu : UIScreen
{
    [Header("CHALLENGES")]
    [SerializeField] private List<GameObject> challengesRoot;
    [SerializeField] private List<UnlockableButton> characterButtons;
    [SerializeField] private GameObject firstElement;

    [Header("ERADICATOR")]
    [SerializeField] private CanvasGroup eradicatorCanvas;


    [Header("SLASHER")]
    [SerializeField] private CanvasGroup slasherCanvas;

    [Header("GUNSLINGER")]
    [SerializeField] private CanvasGroup gunslingerCanvas;

    [Header("SPARK")]
    [SerializeField] private CanvasGroup sparkCanvas;

    public override void EnableScreen(float duration = 0.3f)
    {
        base.EnableScreen(duration);

        // Init challenges
        for (int i = 0; i < challengesRoot.Count; i++)
        {
            for (int j = 0; j < challengesRoot[i].transform.childCount; j++)
            {
                // Every direct child of each root must carry a ChallengeUnlock, because the
                // GetComponent result is used without a null check.
                challengesRoot[i].transform.GetChild(j).GetComponent<ChallengeUnlock>().InitializeChallenge();
            }
        }

        // Opening the screen always lands on the eradicator tab, whichever tab was showing when it
        // was last closed.
        ActivateEradicatorChallenges();

        // Set character buttons
        for (int i = 0; i < characterButtons.Count; i++)
        {
            // Button i is matched to the CharacterType whose value is i, so the list order must
            // follow the enum order; for example, the button at index 2 shows the state of the
            // type with value 2.
            characterButtons[i].SetUnlocked(AppController.Instance.GetProgressionManager().IsCharacterUnlocked((CharacterType)i));
        }

        // Focus moves to firstElement only when a controller is in use; otherwise the event
        // system's selection is left as it was.
        if (input.UsingController())
        {
            input.GetEventSystem().SetSelectedGameObject(firstElement);
        }
    }

    public void ActivateEradicatorChallenges()
    {
        AppController.Instance.FadeScreen(eradicatorCanvas, 1f, 0.1f, 0, true);
        AppController.Instance.FadeScreen(slasherCanvas, 0f, 0.1f, 0, true);
        AppController.Instance.FadeScreen(gunslingerCanvas, 0f, 0.1f, 0, true);
        AppController.Instance.FadeScreen(sparkCanvas, 0f, 0.1f, 0, true);
    }

    public void ActivateSlasherChallenges()
    {
        AppController.Instance.FadeScreen(eradicatorCanvas, 0f, 0.1f, 0, true);
        AppController.Instance.FadeScreen(slasherCanvas, 1f, 0.1f, 0, true);
        AppController.Instance.FadeScreen(gunslingerCanvas, 0f, 0.1f, 0, true);
        AppController.Instance.FadeScreen(sparkCanvas, 0f, 0.1f, 0, true);
    }

    public void ActivateGunslingerChallenges()
    {
        AppController.Instance.FadeScreen(eradicatorCanvas, 0f, 0.1f, 0, true);
        AppController.Instance.FadeScreen(slasherCanvas, 0f, 0.1f, 0, true);
        AppController.Instance.FadeScreen(gunslingerCanvas, 1f, 0.1f, 0, true);
        AppController.Instance.FadeScreen(sparkCanvas, 0f, 0.1f, 0, true);
    }

    public void ActivateSparkChallenges()
    {
        AppController.Instance.FadeScreen(eradicatorCanvas, 0f, 0.1f, 0, true);
        AppController.Instance.FadeScreen(slasherCanvas, 0f, 0.1f, 0, true);
        AppController.Instance.FadeScreen(gunslingerCanvas, 0f, 0.1f, 0, true);
        AppController.Instance.FadeScreen(sparkCanvas, 1f, 0.1f, 0, true);
    }

    public void SelectFirstElement()
    {
        input.GetEventSystem().SetSelectedGameObject(firstElement);
    }
}
