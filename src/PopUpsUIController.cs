/*
 * Shows the HUD's short-lived pop-ups: a world-entry banner played by an Animator, an item
 * received or removed notice, challenge and quest-unlock cards, a reward tooltip attached to an
 * owner object, and an insight marker. Most of them appear and disappear by fading CanvasGroups
 * through AppController.FadeScreen, while the world banner and the item notice run their own
 * timing coroutines. Other code calls these methods directly. The only bus events handled are
 * insight acquisition, which shows the insight marker, and run completion, after which the
 * controller stops listening.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Localization;
using Dorradex.Managers;

public class PopUpsUIController : MonoBehaviour
{
    public enum QuestPopUpType
    {
        Alteration,
        Character,
        NPC
    }
    /// <summary>
    /// None is -1 so that Alpha, Beta and Gamma take 0, 1 and 2 and can index characterVariantIcon
    /// directly in SetQuestPopUpSprite.
    /// </summary>
    public enum QuestPopUpCharacterVariant
    {
        None = -1,
        Alpha,
        Beta,
        Gamma
    }
    public struct UnlockablesSprites
    {
        public Sprite alphaSpeciality;
        public Sprite betaSpeciality;
        public Sprite gammaSpeciality;
        public Sprite hubRobotNPC;
    }
    // Event Bus
    private IEventBus eventBus;
    [Header("WORLD POP UP")]
    [SerializeField] private CanvasGroup worldEnterPopUp;
    [SerializeField] private Animator worldEnterPopUpAnim;
    [SerializeField] private LocalizeTM worldEnterText;

    [Header("ITEM POP UP")]
    [SerializeField] private CanvasGroup itemPopUp;
    [SerializeField] private Image itemPopUpImage;
    [SerializeField] private GameObject itemReceivedPopUp;
    [SerializeField] private GameObject itemRemovedPopUp;
    [SerializeField] private LocalizeTM itemPopUpKey;

    [Header("INTERACTION POP UP")]
    [SerializeField] private InteractionMessage interactionMessage;

    [Header("CHALLENGE POP UP")]
    [SerializeField] private CanvasGroup challengePopUp;
    [SerializeField] LocalizeTM challengeTitle;
    [SerializeField] LocalizeTM challengeDescription;
    [SerializeField] private CanvasGroup challengeAlertPopUp;
    [SerializeField] private LocalizeTM challengeAlertDescription;

    [Header("REWARD POP UP")]
    [SerializeField] private Billboard rewardInfoPopUp;
    [SerializeField] private LocalizeTM rewardTitle;
    [SerializeField] private LocalizeTM rewardDesc;

    [Header("QUEST POP UP")]
    [SerializeField] private CanvasGroup questPopUp;
    [SerializeField] private Image questImage;
    [SerializeField] private LocalizeTM questTitle;
    [SerializeField] private LocalizeTM questDesc;

    [Header("INSIGHTS")]
    [SerializeField] private GameObject insightPopUp;
    private void Start()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnInsightAcquired>(OnInsightAcquired);
        eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
    }
    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnInsightAcquired>(OnInsightAcquired);
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
    }
    public void SetInteractionMessage(bool state, string customMessage)
    {
        interactionMessage.SetInteractionMessage(state, customMessage);
    }
    /// <summary>
    /// Picks the banner's localization key from the world; a World value with no case keeps the
    /// previous key. The timings are passed unchanged to DisplayPopUp.
    /// </summary>
    public void ShowWorldEnterPopUp(World worldType, float delay, float idleTime, float endTime)
    {
        switch (worldType)
        {
            case World.BLOOD: worldEnterText.SetLocalizationKey("world_blood"); break;
            case World.POISON: worldEnterText.SetLocalizationKey("world_toxic"); break;
            case World.LASER: worldEnterText.SetLocalizationKey("world_laser"); break;
            case World.NO_WORLD: worldEnterText.SetLocalizationKey("world_hub"); break;
            case World.FINAL: worldEnterText.SetLocalizationKey("world_virus"); break;
        }

        StartCoroutine(DisplayPopUp(worldEnterPopUp, worldEnterPopUpAnim, delay, idleTime, endTime));
    }
    /// <summary>
    /// Waits delay seconds, shows the pop-up and plays Show from its start, holds for idleTime,
    /// plays Hide, then hides it endTime seconds later and turns the Animator off. For example,
    /// delay 1, idleTime 2 and endTime 0.5 show it at 1 s, start Hide at 3 s and clear it at 3.5 s.
    /// </summary>
    public IEnumerator DisplayPopUp(CanvasGroup targetPopUp, Animator targetAnimator, float delay, float idleTime, float endTime)
    {
        yield return new WaitForSeconds(delay);
        targetPopUp.alpha = 1f;
        targetAnimator.enabled = true;
        // Layer -1 plays the first state with this name, and normalized time 0 restarts it even if
        // the Animator is already in that state.
        targetAnimator.Play("Show", -1, 0f);
        yield return new WaitForSeconds(idleTime);
        targetAnimator.Play("Hide", -1, 0f);
        yield return new WaitForSeconds(endTime);
        targetPopUp.alpha = 0f;
        targetAnimator.enabled = false;
    }
    /// <summary>
    /// Sets the picture and key, then activates exactly one of the received or removed headers,
    /// chosen by removed.
    /// </summary>
    public void ChangeItemPopUp(Sprite newImage, string newKey, bool removed)
    {
        itemPopUpImage.sprite = newImage;
        itemPopUpKey.SetLocalizationKey(newKey);
        itemRemovedPopUp.SetActive(removed);
        itemReceivedPopUp.SetActive(!removed);
        // A new pop-up stops the earlier one's timer, so its fade-out cannot hide this one early.
        StopCoroutine("ItemPopUp");
        // Both calls use the string form because Unity's StopCoroutine(string) stops only
        // coroutines started with that same string form.
        StartCoroutine("ItemPopUp");
    }
    /// <summary>
    /// Starts a 0.5 s fade-in, then starts the fade-out 2 s after that call unless a new
    /// ChangeItemPopUp stops the coroutine first.
    /// </summary>
    private IEnumerator ItemPopUp()
    {
        // Show Item PopUp
        AppController.Instance.FadeScreen(itemPopUp, 1f, 0.5f);
        // Wait 2 Seconds
        yield return new WaitForSeconds(2);
        // Hide Item PopUp
        AppController.Instance.FadeScreen(itemPopUp, 0f, 0.5f);
    }
    /// <summary>
    /// Keys are built from the id, so id 4 uses anomaly_4_name and anomaly_4_desc, and the alert
    /// card reuses that description. The alert is faded in and out by two FadeScreen calls issued
    /// together that differ in target alpha, duration and last argument.
    /// </summary>
    public void ActivateChallengePopUp(int id)
    {
        AppController.Instance.FadeScreen(challengePopUp, 1f, 0.5f, 1f);
        AppController.Instance.FadeScreen(challengeAlertPopUp, 1f, 0.3f, 1f);
        AppController.Instance.FadeScreen(challengeAlertPopUp, 0f, 0.5f, 4f);
        challengeTitle.SetLocalizationKey("anomaly_" + id + "_name");
        challengeDescription.SetLocalizationKey("anomaly_" + id + "_desc");
        challengeAlertDescription.SetLocalizationKey("anomaly_" + id + "_desc");
    }
    public void DeactivateChallengePopUp()
    {
        AppController.Instance.FadeScreen(challengePopUp, 0f, 0.5f); 
    }
    /// <summary>
    /// Owner and offset are applied before the state check, so they are set even when hiding. When
    /// state is false, the method returns before the reward lookup and type is never read.
    /// </summary>
    public void SetRewardInfoPopUp(bool state, RewardItemType type = RewardItemType.Cells, GameObject owner = null, float xOffset = 0, float yOffset = 0f)
    {
        rewardInfoPopUp.SetOffset(new Vector2(xOffset, yOffset));
        rewardInfoPopUp.SetOwner(owner);
        rewardInfoPopUp.gameObject.SetActive(state);
        if (!state) return;
        RewardData rewardData = RunManager.Instance.GetRewardsLibrary().ReturnReward(type);
        rewardTitle.SetLocalizationKey(rewardData.nameKey);
        rewardDesc.SetLocalizationKey(rewardData.descriptionKey);
    }
    /// <summary>
    /// Uses a fixed title and a description key built from the id, so id 3 gives
    /// charUnlock_3_challenge. The &lt;0&gt; placeholder is filled only when the unlocks report an
    /// amount above 0. The image comes from a fixed table of ids; an id with no case keeps the
    /// sprite the image already had. The card is then faded in and back out by two FadeScreen
    /// calls.
    /// </summary>
    public void ActivateQuestPopUp(int id)
    {
        questTitle.SetLocalizationKey("unlock_challenge");
        questDesc.SetLocalizationKey("charUnlock_" + id + "_challenge");
        int amountNeeded = AppController.Instance.GetProgressionManager().GetUnlocks().GetChallengesValue(id);
        if (amountNeeded > 0)
            questDesc.ReplaceText("<0>", amountNeeded.ToString());
        switch (id)
        {
            case 0: questImage.sprite = SetQuestPopUpSprite(7, QuestPopUpType.Alteration); break;
            case 1: questImage.sprite = SetQuestPopUpSprite(0, QuestPopUpType.Character, QuestPopUpCharacterVariant.Beta); break;
            case 2: questImage.sprite = SetQuestPopUpSprite(0, QuestPopUpType.Character, QuestPopUpCharacterVariant.Gamma); break;
            case 3: questImage.sprite = SetQuestPopUpSprite(10, QuestPopUpType.Alteration); break;
            case 12: questImage.sprite = SetQuestPopUpSprite(11, QuestPopUpType.Alteration); break;
            case 13: questImage.sprite = SetQuestPopUpSprite(1, QuestPopUpType.Character, QuestPopUpCharacterVariant.Gamma); break;
            case 14: questImage.sprite = SetQuestPopUpSprite(1, QuestPopUpType.Character, QuestPopUpCharacterVariant.Beta); break;
            case 15: questImage.sprite = SetQuestPopUpSprite(15, QuestPopUpType.Alteration); break;
            case 24: questImage.sprite = SetQuestPopUpSprite(21, QuestPopUpType.Alteration); break;
            case 25: questImage.sprite = SetQuestPopUpSprite(2, QuestPopUpType.Character, QuestPopUpCharacterVariant.Beta); break;
            case 26: questImage.sprite = SetQuestPopUpSprite(2, QuestPopUpType.Character, QuestPopUpCharacterVariant.Gamma); break;
            case 27: questImage.sprite = SetQuestPopUpSprite(24, QuestPopUpType.Alteration); break;
            case 36: questImage.sprite = SetQuestPopUpSprite(2, QuestPopUpType.Alteration); break;
            case 37: questImage.sprite = SetQuestPopUpSprite(3, QuestPopUpType.Character, QuestPopUpCharacterVariant.Beta); break;
            case 38: questImage.sprite = SetQuestPopUpSprite(4, QuestPopUpType.Alteration); break;
            case 39: questImage.sprite = SetQuestPopUpSprite(3, QuestPopUpType.Character, QuestPopUpCharacterVariant.Gamma); break;
            case 96: questImage.sprite = SetQuestPopUpSprite(1, QuestPopUpType.Character, QuestPopUpCharacterVariant.Alpha); break;
            case 97: questImage.sprite = SetQuestPopUpSprite(3, QuestPopUpType.Character, QuestPopUpCharacterVariant.Alpha); break;
            case 98: questImage.sprite = SetQuestPopUpSprite(2, QuestPopUpType.Character, QuestPopUpCharacterVariant.Alpha); break;
            case 99: questImage.sprite = SetQuestPopUpSprite(0, QuestPopUpType.NPC); break;
        }
        AppController.Instance.FadeScreen(questPopUp, 1f, 0.3f, 0f);
        AppController.Instance.FadeScreen(questPopUp, 0f, 0.3f, 3f);
    }
    /// <summary>
    /// Returns the icon for the given kind: an Alteration skill icon, a character's variant icon or
    /// an NPC icon. A Character request with variant None breaks out of the switch and returns
    /// null.
    /// </summary>
    private Sprite SetQuestPopUpSprite(int id, QuestPopUpType popUpType, QuestPopUpCharacterVariant popUpCharVar = QuestPopUpCharacterVariant.None)
    {
        switch (popUpType)
        {
            case QuestPopUpType.Alteration: return DnaManager.Instance.GetSkillSO(id, SkillType.Alteration).icon;
            case QuestPopUpType.Character:
                if (popUpCharVar != QuestPopUpCharacterVariant.None)
                    return AppController.Instance.GetCharacterData((CharacterType)id).characterVariantIcon[(int)popUpCharVar];
                else
                    break;
            case QuestPopUpType.NPC: return AppController.Instance.GetNPCData(id).npcIcon;
        }
        return null;
    }
    public void SetInsightPopUp(bool state)
    {
        insightPopUp.SetActive(state);
    }
    public void OnInsightAcquired(OnInsightAcquired eventData)
    {
        SetInsightPopUp(true);
    }
    /// <summary>
    /// Once a run completes, insight events no longer show the marker, because both subscriptions
    /// are removed here.
    /// </summary>
    public void OnRunCompleted(OnRunCompleted eventData)
    {
        eventBus.Unsubscribe<OnInsightAcquired>(OnInsightAcquired);
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
    }
}
