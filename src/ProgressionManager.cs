using System.Collections.Generic;
using System.Linq;
using Dorradex.Managers;
using UnityEngine;

/// <summary>
/// Keeps the player's save, loaded and written through BinarySaver, and writes it whenever what it
/// holds changes. Also keeps what lasts one run: cells, DNA and virus samples earned, quest items
/// carried and the run's stats, which are added to the saved stats when the run ends.
/// </summary>
public class ProgressionManager : MonoBehaviour
{
    #region Variables
    private const string userID = "";

    private BinarySaver<SaveData> saver;
    private SaveData saveData;
    private UnlocksProgression unlocks;
    private IEventBus eventBus;
    private ItemSO[] items;

    private int cells;
    private int runDNA;
    private int virusSamples;
    private GameStats runStats = new GameStats();
    private List<QuestItemType> questItems = new List<QuestItemType>();
    private Dictionary<QuestItemType, GameObject> questObjects = new Dictionary<QuestItemType, GameObject>();
    #endregion

    #region Setup and save
    /// <summary>
    /// Called by AppController.Awake: loads the save (a new one on the first start or when the file
    /// can't be read), creates the unlocks and hands them what the save holds.
    /// </summary>
    public void InitializeManager()
    {
        saver = new BinarySaver<SaveData>(userID);
        saveData = saver.LoadData();
        items = Resources.LoadAll<ItemSO>("Items");

        // Only a new save lacks stats: it starts in the tutorial with the Eradicator and one entry
        // per mutation family, and is written at once (UnlockCharacter saves).
        if (saveData.gameStats == null)
        {
            saveData.gameStats = new GameStats();
            saveData.challengesProgression = new ChallengesProgression();
            saveData.stage = (int)GameStage.Tutorial;
            MutationFamily[] families = { MutationFamily.Damage, MutationFamily.Deflect, MutationFamily.Support, MutationFamily.Special };
            for (int i = 0; i < families.Length; i++)
            {
                saveData.virusUnlocks[i] = new VirusUnlock(families[i]);
            }
            UnlockCharacter(CharacterType.Eradicator);
        }

        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnRunStarted>(OnRunStarted);
        eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Subscribe<OnRoomFinished>(OnRoomFinished);
        eventBus.Subscribe<OnDnaPiecePlaced>(OnDnaPiecePlaced);
        eventBus.Subscribe<OnQuestItemPicked>(OnQuestItemPicked);

        // Unlocks re-applies the saved upgrades and challenges; their rewards land back here.
        unlocks = gameObject.AddComponent<UnlocksProgression>();
        unlocks.SetChallengesProgression(saveData.challengesProgression);
        foreach (VirusUnlock virusUnlock in saveData.virusUnlocks)
        {
            unlocks.InitializeVirusUnlocks(virusUnlock);
        }
        for (int i = 0; i < saveData.dnaUnlocks.Length; i++)
        {
            if (saveData.dnaUnlocks[i] == 1) unlocks.AddUpgradeToUnlocked(i, false);
        }
        for (int i = 0; i < saveData.challenges.Length; i++)
        {
            if (saveData.challenges[i] == 1) unlocks.AddChallengeToUnlocked(i, false);
        }
    }

    private void OnDestroy()
    {
        if (eventBus == null) return;
        eventBus.Unsubscribe<OnRunStarted>(OnRunStarted);
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Unsubscribe<OnRoomFinished>(OnRoomFinished);
        eventBus.Unsubscribe<OnDnaPiecePlaced>(OnDnaPiecePlaced);
        eventBus.Unsubscribe<OnQuestItemPicked>(OnQuestItemPicked);
    }

    public UnlocksProgression GetUnlocks()
    {
        return unlocks;
    }

    public GameStage GetGameStage()
    {
        return (GameStage)saveData.stage;
    }

    public SaveData GetDataToSave()
    {
        return saveData;
    }

    public void SaveGame()
    {
        saver.SaveData(saveData);
    }
    #endregion

    #region Tutorial and prologue
    public bool IsTutorialCompleted()
    {
        return saveData.tutorialCompleted == 1;
    }

    public void CompleteTutorial()
    {
        saveData.tutorialCompleted = 1;
        if (saveData.stage == (int)GameStage.Tutorial) saveData.stage = (int)GameStage.STAGE_ZERO;
        SaveGame();
    }

    public bool PrologueCompleted()
    {
        return saveData.demoFinished == 1;
    }
    #endregion

    #region Characters and skills
    public bool IsCharacterUnlocked(CharacterType character)
    {
        return saveData.characters[(int)character, 0] == 1;
    }

    public bool IsVariantUnlocked(CharacterType character, CharacterVariant variant)
    {
        return saveData.variants[(int)character, (int)variant] == 1;
    }

    public bool IsCharacterSkinUnlocked(CharacterType character, int skin)
    {
        return saveData.characters[(int)character, skin] == 1;
    }

    public int HowManyCharactersUnlocked()
    {
        int count = 0;
        for (int i = 0; i < saveData.characters.GetLength(0); i++)
        {
            if (saveData.characters[i, 0] == 1) count++;
        }
        return count;
    }

    /// <summary>
    /// A character comes with its first skin and its first variant.
    /// </summary>
    public void UnlockCharacter(CharacterType character)
    {
        saveData.characters[(int)character, 0] = 1;
        saveData.variants[(int)character, (int)CharacterVariant.Alpha] = 1;
        SaveGame();
    }

    public void UnlockVariant(CharacterType character, CharacterVariant variant)
    {
        saveData.variants[(int)character, (int)variant] = 1;
        SaveGame();
    }

    public void UnlockArtifactSkill(int id, bool save)
    {
        saveData.artifacts[id] = 1;
        if (save) SaveGame();
    }

    public void UnlockNeutralSkill(int id, bool save)
    {
        saveData.neutralSkills[id] = 1;
        if (save) SaveGame();
    }

    /// <summary>
    /// Ids of the skills a run may offer. Neutral skills that a mutation (virus) unlock grants are
    /// offered once bought, the others from the start; alteration and stat skills always.
    /// </summary>
    public List<int> GetUnlockedSkills(SkillType type)
    {
        DataLibrary data = AppController.Instance.GetStatsManager().GetDataLibrary();
        switch (type)
        {
            case SkillType.Neutral:
                List<int> bought = AppController.Instance.GetStatsManager().GetUnlocksLibrary().mutations.SelectMany(m => m.mutation).ToList();
                return data.neutralSkills.Select(s => s.id).Where(id => saveData.neutralSkills[id] == 1 || !bought.Contains(id)).ToList();
            case SkillType.Alteration:
                return data.alterationSkills.Select(s => s.id).ToList();
            case SkillType.Stat:
                return data.statSkills.Select(s => s.id).ToList();
        }
        return new List<int>();
    }
    #endregion

    #region Currencies
    public float GetCells()
    {
        return cells;
    }

    public void EarnCells(int amount)
    {
        cells += amount;
        RunManager.Instance.GetUIManager().GetHudUI().UpdateCellsText();
    }

    public bool SpendCells(int amount)
    {
        if (cells < amount) return false;
        cells -= amount;
        RunManager.Instance.GetUIManager().GetHudUI().UpdateCellsText();
        return true;
    }

    public int GetRunDNA()
    {
        return runDNA;
    }

    public int GetTotalDNA()
    {
        return saveData.dnaCurrency;
    }

    /// <summary>
    /// DNA counts for the run and goes to the saved total at once.
    /// </summary>
    public void EarnDNA(int amount)
    {
        runDNA += amount;
        saveData.dnaCurrency += amount;
        SaveGame();
    }

    public bool UseDNA(int amount)
    {
        if (saveData.dnaCurrency < amount) return false;
        saveData.dnaCurrency -= amount;
        SaveGame();
        return true;
    }

    public int GetVirusSamples()
    {
        return virusSamples;
    }

    public void EarnVirusSamples(int amount)
    {
        virusSamples += amount;
    }

    public bool UseVirusSamples(int amount)
    {
        if (virusSamples < amount) return false;
        virusSamples -= amount;
        return true;
    }

    /// <summary>
    /// Drops what the run earned and carried, when the player leaves the run-end screen.
    /// </summary>
    public void ClearRunRewards()
    {
        cells = 0;
        runDNA = 0;
        virusSamples = 0;
        questItems.Clear();
        questObjects.Clear();
    }

    public GameStats GetRunStats()
    {
        return runStats;
    }
    #endregion

    #region Tuning lookups
    /// <summary>
    /// Amount of a currency ("cells", "exp") that a room of this type gives after that many worlds;
    /// 0 for a currency or room type without data.
    /// </summary>
    public int GetRoomRewardQuantity(string currency, RoomType roomType, int worldsCompleted)
    {
        foreach (CurrencyData data in AppController.Instance.GetStatsManager().GetGeneralLibrary().currencies)
        {
            if (data.currency != currency) continue;
            switch (roomType)
            {
                case RoomType.COMBAT: return data.combat[worldsCompleted];
                case RoomType.ELITE_COMBAT: return data.elite[worldsCompleted];
                case RoomType.CHALLENGE: return data.challenge[worldsCompleted];
                case RoomType.BOSS: return data.boss[worldsCompleted];
            }
        }
        return 0;
    }

    /// <summary>
    /// Percentage of a node type on the tree map of the run's current world (by worlds completed).
    /// </summary>
    public int GetTreeMapProgressionOnCurrentWorld(string nodeType)
    {
        TreeMapData data = AppController.Instance.GetStatsManager().GetGeneralLibrary().treeMap.Find(d => d.nodeType == nodeType);
        return data == null ? 0 : data.world[RunManager.Instance.GetWorldsCompleted()];
    }

    /// <summary>
    /// Percentage added to enemy stats in the run's current world (by worlds completed).
    /// </summary>
    public int GetDifficultyProgressionOnCurrentWorld(string value)
    {
        DifficultyData data = AppController.Instance.GetStatsManager().GetGeneralLibrary().difficulty.Find(d => d.value == value);
        return data == null ? 0 : data.world[RunManager.Instance.GetWorldsCompleted()];
    }
    #endregion

    #region Quests and items
    public void CompleteQuest(int questId)
    {
        saveData.quests[questId] = 1;
        SaveGame();
        eventBus.Publish(new OnQuestCompleted(questId));
    }

    public bool CheckQuestCompleted(int questId)
    {
        return saveData.quests[questId] == 1;
    }

    public void UnlockInsight(int questId, int insightId)
    {
        saveData.insights[questId, insightId] = 1;
        SaveGame();
        eventBus.Publish(new OnInsightAcquired(questId, insightId));
    }

    public bool CheckInsightDiscovered(int questId, int insightId)
    {
        return saveData.insights[questId, insightId] == 1;
    }

    public void AddQuestItem(QuestItemType item)
    {
        questItems.Add(item);
        ItemSO info = GetItemInfo(item);
        GetPauseUI().CreateItemInInventory(item, info.itemNameKey, info.icon);
    }

    public bool PlayerHasItem(QuestItemType item)
    {
        return questItems.Contains(item);
    }

    /// <summary>
    /// Takes the item from the inventory, with the object that was created for it.
    /// </summary>
    public void RemoveItem(QuestItemType item)
    {
        questItems.Remove(item);
        if (questObjects.TryGetValue(item, out GameObject questObject))
        {
            Destroy(questObject);
            questObjects.Remove(item);
        }
        GetPauseUI().RemoveItemInInventory(item);
    }

    public ItemSO GetItemInfo(QuestItemType item)
    {
        return items.FirstOrDefault(i => i.item == item);
    }

    /// <summary>
    /// The player carries a copy of the object while carrying the item.
    /// </summary>
    public void CreateQuestObject(QuestItemType item, GameObject questObject)
    {
        GameObject newObject = Instantiate(questObject, RunManager.Instance.GetActivePlayer().transform);
        newObject.SetActive(true);
        questObjects[item] = newObject;
    }

    private PauseUIController GetPauseUI()
    {
        return RunManager.Instance.GetUIManager().GetPauseUI();
    }
    #endregion

    #region Events
    private void OnRunStarted(OnRunStarted eventData)
    {
        runStats = new GameStats();
    }

    /// <summary>
    /// Adds the run's stats to the saved ones. Beating the game in the prologue stage finishes the
    /// prologue and opens the next stage.
    /// </summary>
    private void OnRunCompleted(OnRunCompleted eventData)
    {
        if (eventData.PlayerIsDead)
        {
            runStats.timesDead++;
        }
        else
        {
            runStats.runsCompleted++;
            if (saveData.stage == (int)GameStage.STAGE_ZERO)
            {
                saveData.demoFinished = 1;
                saveData.stage = (int)GameStage.STAGE_ONE;
            }
        }

        GameStats total = saveData.gameStats;
        total.runsCompleted += runStats.runsCompleted;
        total.timesDead += runStats.timesDead;
        total.enemiesKilled += runStats.enemiesKilled;
        total.bossesKilled += runStats.bossesKilled;
        total.mutationsAcquired += runStats.mutationsAcquired;
        total.roomsCleared += runStats.roomsCleared;
        SaveGame();
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        runStats.enemiesKilled++;
        if (eventData.IsBoss()) runStats.bossesKilled++;
    }

    private void OnRoomFinished(OnRoomFinished eventData)
    {
        runStats.roomsCleared++;
    }

    private void OnDnaPiecePlaced(OnDnaPiecePlaced eventData)
    {
        runStats.mutationsAcquired++;
    }

    private void OnQuestItemPicked(OnQuestItemPicked eventData)
    {
        AddQuestItem(eventData.Item);
    }
    #endregion
}
