/*
 * Drives the end-of-run screens, from a run-completed event until the next scene loads. The event
 * records whether the player won and which game stage was completed. It then fades the panel in
 * and, after a delay, either plays a stage-specific victory message or opens the run summary
 * directly. From the summary the flow moves to the virus unlocks screen when samples were earned
 * and unlocks remain, then to a promo screen in experiment builds. Finally it loads the hub, or a
 * new run after a quick restart. currentScreen tracks the visible screen so controller focus can
 * be restored when the input device changes.
 */
using MoreMountains.Feedbacks;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using Localization;
using Dorradex.Managers;

public class DeathUIController : MonoBehaviour
{
    private enum DeathScreen { Summary, Unlocks, Promo, Message, NoScreen }
    private IEventBus eventBus;
    private CanvasGroup deathCanvas;
    /// <summary>
    /// NoScreen after Disable, so later input changes no longer move focus.
    /// </summary>
    private DeathScreen currentScreen;
    /// <summary>
    /// Set from OnRunCompleted; true routes the flow through the message screen before the summary.
    /// </summary>
    private bool playerBeatGame;
    private GameStage completedGameStage;
    /// <summary>
    /// Set by the button that opened the unlocks screen and read by GoToHubButton to load a new run
    /// instead of the hub; Enable resets it to false.
    /// </summary>
    private bool quickRestart;

    [Header("SUMMARY")]
    [SerializeField] private CanvasGroup summaryScreen;
    [SerializeField] private GameObject summaryFirstElement;

    //DNA SECTION
    [Header("DNA")]
    [SerializeField] private TextMeshProUGUI genericDNA;
    [SerializeField] private TextMeshProUGUI virusSamples;

    //STATS SECTION
    [Header("DATA")]
    [SerializeField] private LocalizeTM charName;
    [SerializeField] private TextMeshProUGUI duration;
    [SerializeField] private TextMeshProUGUI runs;
    [SerializeField] private TextMeshProUGUI threats;
    [SerializeField] private TextMeshProUGUI letalThreats;
    [SerializeField] private TextMeshProUGUI mutations;
    [SerializeField] private TextMeshProUGUI areas;
    [SerializeField] private TextMeshProUGUI efficiency;

    [Header("PROMO SCREENS")]
    [SerializeField] private CanvasGroup logoScreen;
    [SerializeField] private CanvasGroup promoScreen;
    [SerializeField] private GameObject promoScreenFirstElement;

    //MESSAGE SCREEN 
    [Header("MESSAGE")]
    [SerializeField] private CanvasGroup messageScreen;
    [SerializeField] private LocalizeTM finalMessage;
    [SerializeField] private MMFeedbacks displayMessageFeedback;

    //UNLOCKS SECTION
    [Header("UNLOCKS")]
    [SerializeField] private CanvasGroup unlocksScreen;
    [SerializeField] private CanvasGroup unlocksVirusAcquired;
    [SerializeField] private TextMeshProUGUI samplesQuantityText;
    /// <summary>
    /// Reassigned at runtime to the first active unlock button, and used as the focus target
    /// whenever the unlocks screen is up.
    /// </summary>
    [SerializeField] private GameObject unlocksFirstElement;
    [SerializeField] private GameObject unlocksSkillAcquiredButton;
    [SerializeField] private UnityEngine.UI.Button unlocksContinueButton;
    [SerializeField] private GameObject unlocksContinueMessage;
    [SerializeField] private List<VirusUnlocksButton> unlocksButtons;
    [SerializeField] private LocalizeTM unlocksSkillName;
    [SerializeField] private LocalizeTM unlocksSkillDesc;
    [SerializeField] private Image unlocksSkillIcon;
    [SerializeField] private List<Image> unlocksSkillFrame;
    [SerializeField] private Animator virusUnlokcAnim;

    void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
        // Subscribed here and removed in OnDestroy so the bus never calls into a destroyed
        // controller.
        eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
        eventBus.Subscribe<OnInputChanged>(OnInputChanged);
        deathCanvas = GetComponent<CanvasGroup>();
    } 

    void OnDestroy()
    {
        eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
    }

    public void Enable()
    {
       quickRestart = false;
       // Pausing stays off until Disable, so the pause menu cannot open over the end-of-run
       // screens.
       RunManager.Instance.GetUIManager().SetCanPause(false);
       AppController.Instance.FadeScreen(deathCanvas, 1, 0.3f, 3f);
       OpenMessageScreen();
    }

    public void Disable()
    {
        currentScreen = DeathScreen.NoScreen;
        // Clearing the selection keeps a hidden button from receiving controller input once the
        // screens close.
        AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(null);
        RunManager.Instance.GetUIManager().SetCanPause(true);
    }

    private void UpdateRunData()
    {
        // The runs shown are runsCompleted plus timesDead, and every count goes through the same
        // MergeStrings call with the same two strings.
        GameStats localStats = AppController.Instance.GetProgressionManager().GetRunStats();

        //Set Char data
        charName.SetLocalizationKey("characters_" + AppController.Instance.GetSceneCharacter().ToString().ToLower() + "_name");

        //Set Stats data
        runs.text = "000000".MergeStrings((localStats.runsCompleted + localStats.timesDead).ToString(), "FFFFFF");
        threats.text = "000000".MergeStrings(localStats.enemiesKilled.ToString(), "FFFFFF");
        letalThreats.text = "000000".MergeStrings(localStats.bossesKilled.ToString(), "FFFFFF");
        mutations.text = "000000".MergeStrings(localStats.mutationsAcquired.ToString(), "FFFFFF");
        areas.text = "000000".MergeStrings(localStats.roomsCleared.ToString(), "FFFFFF");
        // With no rooms cleared, or in a stage other than the two handled below, the efficiency
        // text is left as it was.
        if (localStats.roomsCleared > 0)
        {
            if (AppController.Instance.GetProgressionManager().GetGameStage() == GameStage.STAGE_ZERO)
            {
                // Rooms cleared as a share of the map length, truncated: 7 of 20 rooms gives 35%.
                int effidiency = (int)((float)localStats.roomsCleared / (float)RunManager.Instance.GetTreeMapManager().mapLength * 100);
                efficiency.text = effidiency.ToString() + "%";
            }
            else if (AppController.Instance.GetProgressionManager().GetGameStage() == GameStage.STAGE_ONE)
            {
                // 33 per world completed plus the current world's share of its 15 rooms, e.g. 2
                // worlds and 35 rooms gives 66 + 33 * 5 / 15 = 77.
                int numerator = 33 * RunManager.Instance.GetWorldsCompleted() + 33 * (localStats.roomsCleared % 15) / 15;
                efficiency.text = numerator.ToString() + "%";
            }
        }

        // Set Time data
        Vector3 time = RunManager.Instance.GetRunTimer();

        //Get strings
        string newHours = time.x < 10 ? "0" + ((int)time.x).ToString() : ((int)time.x).ToString();
        // x, y and z are read as hours, minutes and seconds; values under 10 get a leading zero
        // and all are truncated, so 3.9 minutes shows as 03.
        string newMinutes = time.y < 10 ? "0" + ((int)time.y).ToString() : ((int)time.y).ToString();
        string newSeconds = time.z < 10 ? "0" + ((int)time.z).ToString() : ((int)time.z).ToString();

        //Decorate with grey for empty values
        if (time.x == 0)
        {
            // Zero hours and minutes are wrapped in a colour tag while seconds never are, so 0 h 3
            // m 7 s shows a tinted 00, then 03 and 07.
            newHours = "<color=#292B3C>" + newHours + "</color>";
        }
        if (time.y == 0)
        {
            newMinutes = "<color=#292B3C>" + newMinutes + "</color>";
        }

        //Show new time
        duration.text = newHours + " : " + newMinutes + " : " + newSeconds;
    }

    private void UpdateRewardsData()
    {
        //Set DNA And Samples
        int newDNA = AppController.Instance.GetProgressionManager().GetRunDNA();
        int newSamples = AppController.Instance.GetProgressionManager().GetVirusSamples();

        // Each reward row is hidden through its parent object when the amount is zero or less, so
        // a zero never shows.
        if (newDNA > 0)
        {
            genericDNA.transform.parent.gameObject.SetActive(true);
            genericDNA.text = newDNA.ToString();
        }
        else
        {
            genericDNA.transform.parent.gameObject.SetActive(false);
        }

        if (newSamples > 0)
        {
            virusSamples.transform.parent.gameObject.SetActive(true);
            virusSamples.text = newSamples.ToString();
        }
        else
        {
            virusSamples.transform.parent.gameObject.SetActive(false);
        }
    }

    #region Logo Screen

    public void EnableLogoScreen()
    {
        AppController.Instance.FadeScreen(logoScreen, 1, 0);
    }

    #endregion

    #region Unlocks Methods
    public void UpdateVirusUnlocksTexts()
    {
        // Prefixes the sample count with x, so 3 samples read x3.
        samplesQuantityText.text = "x" + AppController.Instance.GetProgressionManager().GetVirusSamples().ToString();
    }

    /// <summary>
    /// The continue button and the waiting message are shown as opposites: true shows the button
    /// and hides the message.
    /// </summary>
    public void EnableUnlocksContinueButton(bool newState)
    {
        unlocksContinueButton.interactable = newState;
        unlocksContinueButton.gameObject.SetActive(newState);
        unlocksContinueMessage.SetActive(!newState);
    }

    public void EnableUnlocksSkillAcquiredScreen(int skillId)
    {
        //Disable buttons from the background
        for (int i = 0; i < unlocksButtons.Count; i++)
        {
            // Only buttons already active are locked, so hidden ones keep their own state while
            // the pop-up is open.
            if (unlocksButtons[i].gameObject.activeSelf)
            {
                unlocksButtons[i].GetButtonComponent().interactable = false;
            }
        }

        //Set new popUp data
        SkillSO currentSkill = DnaManager.Instance.GetSkillSO(skillId, SkillType.Neutral);
        unlocksSkillIcon.sprite = currentSkill.icon;
        unlocksSkillName.SetLocalizationKey("skill_neutral_" + skillId + "_name");
        unlocksSkillDesc.SetLocalizationKey("skill_neutral_" + skillId + "_desc");
        SkillData data = AppController.Instance.GetStatsManager().GetSkillData(skillId, currentSkill.type);

        // Description placeholders are numbered by position: <0> takes variables[0], <1> takes
        // variables[1], and so on.
        for (int i = 0; i < data.variables.Count; i++)
        {
            string variableToSwap = "<" + i.ToString() + ">";
            string replaceVariable = data.variables[i].ToString();
            unlocksSkillDesc.ReplaceText(variableToSwap, replaceVariable);
        }

        // Every frame image takes the colour of the skill's mutation family.
        for (int i = 0; i < unlocksSkillFrame.Count; i++)
        {
            unlocksSkillFrame[i].color = RunManager.Instance.GetUIManager().GetPauseUI().GetDnaUI().GetMutationFamilyColor(currentSkill.mutationFamily);
        }

        AppController.Instance.FadeScreen(unlocksVirusAcquired, 1, 0.1f);
        // Playing Appear from normalized time 0 replays the animation even if it ran before.
        virusUnlokcAnim.Play("Appear", -1, 0f);
        if (AppController.Instance.GetInputManager().UsingController())
        {
            AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(unlocksSkillAcquiredButton);
        }
    }

    public void DisableUnlocksSkillAcquiredScreen()
    {
        //Enable buttons from the background
        for (int i = 0; i < unlocksButtons.Count; i++)
        {
            // Mirrors EnableUnlocksSkillAcquiredScreen: the same active buttons are unlocked again
            // and controller focus returns to the first unlock button.
            if (unlocksButtons[i].gameObject.activeSelf)
            {
                unlocksButtons[i].GetButtonComponent().interactable = true;
            }
        }

        //Disable
        AppController.Instance.FadeScreen(unlocksVirusAcquired, 0, 0.2f);
        if (AppController.Instance.GetInputManager().UsingController())
        {
            AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(unlocksFirstElement);
        }
    }

    #endregion

    #region Death Screen Navigation Methods

    public void OpenDeathSummary()
    {
        // After a win the message screen is still visible, so it is faded out before the summary
        // fades in.
        if (playerBeatGame)
        {
            AppController.Instance.FadeScreen(messageScreen, 0);
        }
        AppController.Instance.FadeScreen(summaryScreen, 1, 0.5f);
        // Stats and rewards are refreshed on each opening, so the summary reflects the run that
        // just ended.
        UpdateRunData();
        UpdateRewardsData();
        currentScreen = DeathScreen.Summary;

        if (AppController.Instance.GetInputManager().UsingController())
        {
            AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(summaryFirstElement);
        }
    }

    public void OpenMessageScreen()
    {
        StartCoroutine(OpenMessageScreenCoroutine());
    }

    IEnumerator OpenMessageScreenCoroutine()
    {
        // Input switches to the Menu map at once, and the first screen appears 2.5 seconds later.
        AppController.Instance.GetInputManager().SwitchInputMap("Menu", true);
        
        yield return new WaitForSeconds(2.5f);

        if (playerBeatGame)
        {
            AppController.Instance.FadeScreen(messageScreen, 1);
            yield return new WaitForSeconds(1f);
            StartCoroutine(DisplayMessageBasedOnStage());
            // StartCoroutine runs DisplayMessageBasedOnStage up to its first wait, so the message
            // is already set when currentScreen becomes Message; OpenDeathSummary later changes it
            // to Summary.
            currentScreen = DeathScreen.Message;

        }
        else
        {
            OpenDeathSummary();
        }
    }

    IEnumerator DisplayMessageBasedOnStage()
    {

        // Experiment builds use one message whatever stage was completed; stages without a case
        // set no text but still wait before the summary.
        if (AppController.Instance.IsExperiment())
        {
            finalMessage.SetLocalizationKey("endMessage_sz");
            displayMessageFeedback.PlayFeedbacks();
        }
        else
        {
            switch (completedGameStage)
            {
                case GameStage.NO_STAGE:
                    break;
                case GameStage.STAGE_ZERO:
                    finalMessage.SetLocalizationKey("endMessage_stage0");
                    displayMessageFeedback.PlayFeedbacks();
                    break;
                case GameStage.STAGE_ONE:
                    finalMessage.SetLocalizationKey("endMessage_ea");
                    displayMessageFeedback.PlayFeedbacks();
                    break;
                case GameStage.STAGE_TWO:
                    break;
                case GameStage.STAGE_THREE:
                    break;
                default:
                    break;
            }
        }
        

        yield return new WaitForSeconds(1f);

        // The message stays up for 1 s plus the feedback's length plus 2 s, e.g. 6 s for a 3 s
        // feedback, before the summary opens.
        yield return new WaitForSeconds(displayMessageFeedback.TotalDuration + 2f);

        OpenDeathSummary();
    }

    public void OpenPromoButton()
    {
        // Only experiment builds show the promo screen; every other build goes straight to leaving
        // the run.
        if (AppController.Instance.IsExperiment())
        {
            AppController.Instance.FadeScreen(unlocksScreen, 0, 0.3f);
            AppController.Instance.FadeScreen(promoScreen, 1, 0.3f);

            if (AppController.Instance.GetInputManager().UsingController())
            {
                AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(promoScreenFirstElement);
            }
            currentScreen = DeathScreen.Promo;
        }
        else
        {
            GoToHubButton();
        }
        
    }

    public void OpenVirusUnlocksScreen(bool quickstartButton)
    {
        quickRestart = quickstartButton;

        //If the player didnt earner any virus samples, or if he has the entire virus arsenal completed, it will be skipped
        if (AppController.Instance.GetProgressionManager().GetVirusSamples() > 0 && !AppController.Instance.GetProgressionManager().GetUnlocks().IsAllVirusUnlockCompleted())
        {
            AppController.Instance.FadeScreen(summaryScreen, 0, 0.3f);
            AppController.Instance.FadeScreen(unlocksScreen, 1, 0.3f);

            // Buttons are initialised first so the next loop can see which are active; the first
            // active one becomes the focus target, and if none is active the previous
            // unlocksFirstElement is kept.
            for (int i = 0; i < unlocksButtons.Count; i++)
            {
                unlocksButtons[i].InitButton();
            }

            for (int i = 0; i < unlocksButtons.Count; i++)
            {
                if (unlocksButtons[i].gameObject.activeSelf)
                {
                    unlocksFirstElement = unlocksButtons[i].GetButton();
                    break;
                }
            }

            //Disable continue button and show message
            EnableUnlocksContinueButton(false);

            UpdateVirusUnlocksTexts();

            if (AppController.Instance.GetInputManager().UsingController())
            {
                AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(unlocksFirstElement);
            }
            currentScreen = DeathScreen.Unlocks;
        }
        else
        {
            OpenPromoButton();
        }

    }

    #endregion

    #region Death Screen Method Buttons

    public void GoToHubButton()
    {
        Disable();
        // Run rewards are cleared before either scene load.
        AppController.Instance.GetProgressionManager().ClearRunRewards();
        if (quickRestart)
        {
            AppController.Instance.Load(Scene.Run, false);
        }
        else
        {
            AppController.Instance.Load(Scene.Hub, false);
        }
        
    }

    #endregion

    #region Event Subscriptions
    private void OnRunCompleted(OnRunCompleted eventData)
    {
        // A run counts as beaten when it ended without the player dead.
        playerBeatGame = !eventData.PlayerIsDead;
        completedGameStage = eventData.gameStage;

        Enable();
    }

    private void OnInputChanged(OnInputChanged eventData)
    {
        // Input changes are ignored until the panel is fully faded in, including during the fade
        // itself.
        if (deathCanvas.alpha == 1)
        {
            // A controller gets focus on the current screen's first element; Message and NoScreen
            // set none. Other input clears the selection.
            if (eventData.IsController())
            {
                switch (currentScreen)
                {
                    case DeathScreen.Summary:
                        AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(summaryFirstElement);
                        break;
                    case DeathScreen.Promo:
                        AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(promoScreenFirstElement);
                        break;
                    case DeathScreen.Unlocks:
                        AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(unlocksFirstElement);
                        break;
                    case DeathScreen.Message:
                        break;
                }
            }
            else
            {
                AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(null);
            }
        }
    }

    #endregion
}
