/*
 * Displays one quest's entry in the insight list: its title, one row per insight showing the
 * insight's text or "???", and a completed marker. Start subscribes to insight, quest and run
 * events and then builds the initial state from the progression manager. Later insight and quest
 * events carrying the same quest id update the entry live. The item is shown and brought into the
 * layout once it has a discovered insight or the quest is completed. Run completion or destruction
 * removes the subscriptions.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.UI;
using Localization;

public class InsightItem : MonoBehaviour
{
    private IEventBus eventBus;
    private ProgressionManager progressionManager;

    /// <summary>
    /// Identifies the quest; it is used to build the localisation keys and to filter incoming
    /// events.
    /// </summary>
    [SerializeField] private int questId;
    /// <summary>
    /// Tracks visibility so that SetInsightItem touches the canvas group and layout only when the
    /// state actually changes.
    /// </summary>
    private bool displayed;
    private bool completed;

    [Header("REF")]
    [SerializeField] private GameObject completedText;
    [SerializeField] private Image completedFrame;
    [SerializeField] private GameObject newInsight;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private LayoutElement layoutElement;
    [SerializeField] private LocalizeTM questTitleKey;
    [SerializeField] private List<LocalizeTM> insights;

    private void Start()
    {
        eventBus = AppController.Instance.GetEventManager();
        progressionManager = AppController.Instance.GetProgressionManager();

        eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
        eventBus.Subscribe<OnInsightAcquired>(OnInsightAcquired);
        eventBus.Subscribe<OnQuestCompleted>(OnQuestCompleted);

        InitializeInsight();
    }

    /// <summary>
    /// Hides both by alpha and by ignoreLayout, so a hidden item also takes no space in its layout
    /// group.
    /// </summary>
    public void SetInsightItem(bool state)
    {
        if (state && !displayed)
        {
            canvasGroup.alpha = 1;
            layoutElement.ignoreLayout = false;
            displayed = true;
        }
        else if (!state && displayed)
        {
            canvasGroup.alpha = 0;
            layoutElement.ignoreLayout = true;
            displayed = false;
        }
    }

    public void InitializeInsight()
    {
        // Initialize quest title
        questTitleKey.SetLocalizationKey("quest_" + questId.ToString() + "_title");

        // Initialize every insight to /??/ or their corresponding key
        for (int i = 0; i < insights.Count; i++)
        {
            // Row index i must match both the order of insights and the index the progression
            // manager uses for that quest's insights.
            EnableInsight(i, progressionManager.CheckInsightDiscovered(questId, i));
        }

        // Check if in the previous run you completed the quest, to enable the completed text
        if (progressionManager.CheckQuestCompleted(questId))
        {
            SetCompleted();
            SetInsightItem(true);
        }
    }

    private void EnableInsight(int id, bool unlocked = true)
    {
        // The row's parent is activated whether or not the insight is unlocked, so undiscovered
        // insights still appear, as "???".
        insights[id].transform.parent.gameObject.SetActive(true);

        if (unlocked)
        {
            // For quest 3, insight 1 the key is "quest_3_insight_1".
            insights[id].SetLocalizationKey("quest_" + questId.ToString() + "_insight_" + id.ToString());
            SetInsightItem(true); // Display item if insight obtained
        }
        else
        {
            insights[id].OverrideText("???");
        }
    }

    private void SetCompleted()
    {
        completed = true;
        completedText.SetActive(true);

        // Change item color
        completedFrame.color = new Color32(0, 255, 136, 31);
    }

    public void OnInsightAcquired(OnInsightAcquired eventData)
    {
        if (eventData.QuestId == questId)
        {
            // InsightId indexes insights directly, so it must lie within the list's range.
            EnableInsight(eventData.InsightId);
            SetInsightItem(true); // Display item if insight obtained
        }
    }

    public void OnQuestCompleted(OnQuestCompleted eventData)
    {
        if (eventData.QuestId == questId)
        {
            SetCompleted();
            SetInsightItem(true);
        }
    }

    public void OnRunCompleted(OnRunCompleted eventData)
    {
        // Once a run completes, this item stops reacting to insight and quest events.
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
        eventBus.Unsubscribe<OnInsightAcquired>(OnInsightAcquired);
        eventBus.Unsubscribe<OnQuestCompleted>(OnQuestCompleted);
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
        eventBus.Unsubscribe<OnInsightAcquired>(OnInsightAcquired);
        eventBus.Unsubscribe<OnQuestCompleted>(OnQuestCompleted);
    }
}
