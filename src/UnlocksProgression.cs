/*
 * Keeps the player's permanent unlock state and turns game events into challenge progress. Bought
 * DNA upgrades are recorded by id, and each one adds its value from the unlocks library to a
 * running bonus total that other systems read through the getters. Challenge handlers, subscribed
 * to the event bus in Awake, count feats for the active character and unlock a challenge once its
 * count reaches the first data entry for that id in the library. Unlocking a challenge grants a
 * skill, variant or character through the progression manager. Virus unlocks track tiered
 * purchases per mutation family. SetChallengesProgression must supply the counters object before
 * run events arrive, since the handlers change its fields directly.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lives on a scene object. Awake fetches the event bus, the progression manager and both
/// libraries, so AppController has to be ready first.
/// </summary>
public class UnlocksProgression : MonoBehaviour {
    #region Data
    /// <summary>
    /// Ids of DNA upgrades already applied. IsUpgradeUnlocked checks this list so that one id never
    /// adds its bonus twice.
    /// </summary>
    private List<int> upgradesUnlocked = new List<int> { };
    private List<int> challengesUnlocked = new List<int> { };
    /// <summary>
    /// Per-family virus unlock entries, added by InitializeVirusUnlocks and found by their
    /// unlockType.
    /// </summary>
    private List<VirusUnlock> virusUnlocks = new List<VirusUnlock> { };

    /// <summary>
    /// Bonus totals start at zero and grow as the tiers of each upgrade line are applied. Each
    /// tier's library value is added on top of the earlier ones.
    /// </summary>
    private int initialCells = 0;
    private int healthUpgrade = 0;
    private int reviveHealth = 0;
    private int hubHealer = 0;
    private int shopDiscount = 0;
    private int additionalShopPerc = 0;
    /// <summary>
    /// Lowered by ReduceShopRefreshPrice, which subtracts its argument, so positive inputs drive it
    /// below zero.
    /// </summary>
    private int shopRefreshPrice = 0;
    private int healthOrbBonus = 0;
    private int cellsOrbBonus = 0;
    private int damageStatOrbBonus = 0;
    private int deflectStatOrbBonus = 0;
    private int supportStatOrbBonus = 0;
    /// <summary>
    /// Starts at 2. Upgrades 81 and 82 each add one, so the total reaches 4 with both.
    /// </summary>
    private int initialAlterations = 2;
    private int specialSkillBonusPerc = 0;
    private int bloodInitialSkillUpgrade = 0;
    private int spikesDamageReduction = 0;
    private int bloodSlowReduction = 0;
    private int poisonInitialSkillUpgrade = 0;
    private int poisonDamageReduction = 0;
    private int poisonSpeedReduction = 0;
    private int laserInitialSkillUpgrade = 0;
    private int laserTrapDamageReduction = 0;
    private int laserTrapSpeedReduction = 0;

    /// <summary>
    /// Persistent challenge counters. Handlers increment them and hand them to the save data
    /// through UpdateChallengeProgression.
    /// </summary>
    private ChallengesProgression challengesProgression;
    /// <summary>
    /// Distinct enemy types killed by the main boomerang. It is emptied on every parry and grab, so
    /// the count covers one throw at a time.
    /// </summary>
    private List<EnemyType> enemiesKilledWithBoomerang = new List<EnemyType> { };
    private bool boomerangDeflected = false;
    /// <summary>
    /// Damage from main-boomerang hits, summed until the boomerang is grabbed again.
    /// </summary>
    private float boomerangDamageCombo = 0f;
    /// <summary>
    /// Run timer value in seconds when a Slasher boss fight began. Boss kill time is measured from
    /// it.
    /// </summary>
    private float timeTrialBoss = 0f;
    /// <summary>
    /// Whether the Slasher's active is running, and how many kills it has scored so far. Both are
    /// reset when the active starts.
    /// </summary>
    private bool slasherActiveUsed = false;
    private int slasherActiveKills = 0;
    /// <summary>
    /// Turret kills in the current room. It is reset when a room finishes.
    /// </summary>
    private int turretKills = 0;
    /// <summary>
    /// Set when a Gunslinger boss fight starts and cleared if the energy runs out. If it is still
    /// true at the boss's death, the fight counts for challenge 27.
    /// </summary>
    private bool energyTrialBoss = false;
    /// <summary>
    /// Bosses killed as Spark in this run. It is reset at each run start.
    /// </summary>
    private int worldBossesKilled = 0;
    /// <summary>
    /// Set when a Spark boss fight starts and cleared by any hit on the player.
    /// </summary>
    private bool perfectBoss = false;

    /// <summary>
    /// Orbs that killed inside the current time window for challenge 39. The window opens at
    /// firstOrbKill, in run-timer seconds.
    /// </summary>
    private List<MagicOrbBehaviour> orbsThatKilled = new List<MagicOrbBehaviour>();
    private float firstOrbKill = 0f;

    private IEventBus eventBus;
    private ProgressionManager progressionManager;
    private UnlocksLibrary unlocksData;
    private GeneralLibrary generalConfig;
    #endregion

    #region Base Functions
    /// <summary>
    /// Registers the twelve event handlers that drive challenge tracking. Every subscription here
    /// has a matching Unsubscribe in OnDestroy.
    /// </summary>
    private void Awake() {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnRunStarted>(OnRunStarted);
        eventBus.Subscribe<OnWorldFinished>(OnWorldFinished);
        eventBus.Subscribe<OnRoomFinished>(OnRoomFinished);
        eventBus.Subscribe<OnEnemyHit>(OnEnemyHit);
        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Subscribe<OnPlayerHit>(OnPlayerHit);
        eventBus.Subscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
        eventBus.Subscribe<OnPlayerActiveFinished>(OnPlayerActiveFinished);
        eventBus.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventBus.Subscribe<OnGrabBoomerang>(OnGrabBoomerang);
        eventBus.Subscribe<OnBossBattleStarted>(OnBossBattleStarted);
        eventBus.Subscribe<OnGunslingerEnergyFinished>(OnGunslingerEnergyFinished);

        // Cached so that lookups during events skip AppController.
        progressionManager = AppController.Instance.GetProgressionManager();
        unlocksData = AppController.Instance.GetStatsManager().GetUnlocksLibrary();
        generalConfig = AppController.Instance.GetStatsManager().GetGeneralLibrary();
    }

    private void Start() {
    }

    private void Update() {
        // Outside release builds, pressing J unlocks challenge 0 and saves it, by the same path as
        // earning it in play.
        if (Input.GetKeyDown(KeyCode.J) && !AppController.Instance.IsReleaseBuild()) {
            AddChallengeToUnlocked(0, true);
        }
    }

    /// <summary>
    /// Removes the same twelve handlers that Awake added, so the bus stops calling into a destroyed
    /// component.
    /// </summary>
    private void OnDestroy() {
        eventBus.Unsubscribe<OnRunStarted>(OnRunStarted);
        eventBus.Unsubscribe<OnWorldFinished>(OnWorldFinished);
        eventBus.Unsubscribe<OnRoomFinished>(OnRoomFinished);
        eventBus.Unsubscribe<OnEnemyHit>(OnEnemyHit);
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Unsubscribe<OnPlayerHit>(OnPlayerHit);
        eventBus.Unsubscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
        eventBus.Unsubscribe<OnPlayerActiveFinished>(OnPlayerActiveFinished);
        eventBus.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventBus.Unsubscribe<OnGrabBoomerang>(OnGrabBoomerang);
        eventBus.Unsubscribe<OnBossBattleStarted>(OnBossBattleStarted);
        eventBus.Unsubscribe<OnGunslingerEnergyFinished>(OnGunslingerEnergyFinished);
    }
    #endregion

    #region Unlocks
    public bool IsUpgradeUnlocked(int id) {
        return upgradesUnlocked.Contains(id);
    }

    // Get unlock percentage
    private int GetUnlockValue(int id) {
        if (unlocksData.dnaUnlocks.Count > id) {
            return (int)unlocksData.dnaUnlocks[id].unlock;
        }

        return 0;
    }

    // Get unlock price
    public int GetUnlockPrice(int id) {
        int price = 0;
        if (unlocksData.dnaUnlocks.Count > id) {
            price = unlocksData.dnaUnlocks[id].dna[0];
        }

        return price;
    }

    // Add new upgrade to unlocked upgrades list
    public void AddUpgradeToUnlocked(int id, bool saveData) {
        if (!IsUpgradeUnlocked(id)) {
            UnlockDnaUpgrade(id);
        }

        if (saveData) {
            // Marks the id's slot in the saved array with 1 and writes the save before announcing
            // the purchase.
            progressionManager.GetDataToSave().dnaUnlocks[id] = 1;
            progressionManager.SaveGame();

            eventBus.Publish(new OnDnaUnlockPurchased(id));
        }
    }

    /// <summary>
    /// Records the id, then sends the library value to the bonus total of the id's group. For
    /// example, id 9 with a value of 25 raises healthOrbBonus by 25. Ids outside the listed cases,
    /// such as 16 to 24 or 41 to 49, are still recorded but change no total.
    /// </summary>
    private void UnlockDnaUpgrade(int id) {
        upgradesUnlocked.Add(id);

        int unlockValue = GetUnlockValue(id);
        // Ids come in groups of three or four tiers per bonus. Each tier adds to the same total,
        // so buying all four health tiers sums their four values.
        switch (id) {
            // Health upgrades
            case 0: // Fresh cells
                AddHealthUpgrade(unlockValue);
                break;
            case 1: // Robust cells
                AddHealthUpgrade(unlockValue);
                break;
            case 2: // Nourished cells
                AddHealthUpgrade(unlockValue);
                break;
            case 3: // Energized cells
                AddHealthUpgrade(unlockValue);
                break;

            // Hub Healer upgrades
            case 4:
                AddHubHealer(unlockValue);
                break;
            case 5:
                AddHubHealer(unlockValue);
                break;
            case 6:
                AddHubHealer(unlockValue);
                break;
            case 7:
                AddHubHealer(unlockValue);
                break;

            // Health Orb upgrades
            case 8:
                AddHealthOrbBonus(unlockValue);
                break;
            case 9:
                AddHealthOrbBonus(unlockValue);
                break;
            case 10:
                AddHealthOrbBonus(unlockValue);
                break;
            case 11:
                AddHealthOrbBonus(unlockValue);
                break;

            // Revive upgrades
            case 12:
                AddReviveHealth(unlockValue);
                break;
            case 13:
                AddReviveHealth(unlockValue);
                break;
            case 14:
                AddReviveHealth(unlockValue);
                break;
            case 15:
                AddReviveHealth(unlockValue);
                break;

            // Initial cells upgrades
            case 25:
                AddInitialCells(unlockValue);
                break;
            case 26:
                AddInitialCells(unlockValue);
                break;
            case 27:
                AddInitialCells(unlockValue);
                break;
            case 28:
                AddInitialCells(unlockValue);
                break;

            // Shop Discount upgrades
            case 29:
                AddShopDiscount(unlockValue);
                break;
            case 30:
                AddShopDiscount(unlockValue);
                break;
            case 31:
                AddShopDiscount(unlockValue);
                break;
            case 32:
                AddShopDiscount(unlockValue);
                break;

            // Additional items upgrades
            case 33:
                AddAdditionalShopPerc(unlockValue);
                break;
            case 34:
                AddAdditionalShopPerc(unlockValue);
                break;
            case 35:
                AddAdditionalShopPerc(unlockValue);
                break;
            case 36:
                AddAdditionalShopPerc(unlockValue);
                break;

            // Reboot upgrades
            case 37:
                ReduceShopRefreshPrice(-unlockValue);
                break;
            case 38:
                // ReduceShopRefreshPrice subtracts its argument, so a table value of 5 here moves
                // shopRefreshPrice from 0 to -5.
                ReduceShopRefreshPrice(unlockValue);
                break;
            case 39:
                ReduceShopRefreshPrice(unlockValue);
                break;
            case 40:
                ReduceShopRefreshPrice(unlockValue);
                break;

            // Blood skill subnode 1 upgrades
            case 50:
                // Skill-subnode ids add exactly one upgrade level to their world and ignore the
                // library value.
                AddInitialSkillUpgrade(1, World.BLOOD);
                break;
            case 51:
                AddInitialSkillUpgrade(1, World.BLOOD);
                break;
            case 52:
                AddInitialSkillUpgrade(1, World.BLOOD);
                break;

            // Poison skill subnode 1 upgrades
            case 53:
                AddInitialSkillUpgrade(1, World.POISON);
                break;
            case 54:
                AddInitialSkillUpgrade(1, World.POISON);
                break;
            case 55:
                AddInitialSkillUpgrade(1, World.POISON);
                break;

            // Laser skill subnode 1 upgrades
            case 56:
                AddInitialSkillUpgrade(1, World.LASER);
                break;
            case 57:
                AddInitialSkillUpgrade(1, World.LASER);
                break;
            case 58:
                AddInitialSkillUpgrade(1, World.LASER);
                break;

            // Special Skill upgrades
            case 65:
                AddSpecialSkillBonusPerc(unlockValue);
                break;
            case 66:
                AddSpecialSkillBonusPerc(unlockValue);
                break;
            case 67:
                AddSpecialSkillBonusPerc(unlockValue);
                break;
            case 68:
                AddSpecialSkillBonusPerc(unlockValue);
                break;

            // Support Stat Orb upgrades
            case 69:
                // Stat orb tiers feed one total per mutation family. AddStatOrbBonus picks the
                // total from the family given here.
                AddStatOrbBonus(unlockValue, MutationFamily.Support);
                break;
            case 70:
                AddStatOrbBonus(unlockValue, MutationFamily.Support);
                break;
            case 71:
                AddStatOrbBonus(unlockValue, MutationFamily.Support);
                break;
            case 72:
                AddStatOrbBonus(unlockValue, MutationFamily.Support);
                break;

            // Damage Stat Orb upgrades
            case 73:
                AddStatOrbBonus(unlockValue, MutationFamily.Damage);
                break;
            case 74:
                AddStatOrbBonus(unlockValue, MutationFamily.Damage);
                break;
            case 75:
                AddStatOrbBonus(unlockValue, MutationFamily.Damage);
                break;
            case 76:
                AddStatOrbBonus(unlockValue, MutationFamily.Damage);
                break;

            // Deflect Stat Orb upgrades
            case 77:
                AddStatOrbBonus(unlockValue, MutationFamily.Deflect);
                break;
            case 78:
                AddStatOrbBonus(unlockValue, MutationFamily.Deflect);
                break;
            case 79:
                AddStatOrbBonus(unlockValue, MutationFamily.Deflect);
                break;
            case 80:
                AddStatOrbBonus(unlockValue, MutationFamily.Deflect);
                break;

            // Alterations upgrades
            case 81:
                // Alteration ids add one each, whatever the library value.
                AddInitialAlterations(1);
                break;
            case 82:
                AddInitialAlterations(1);
                break;
        }
    }

    // Unlocks cells given at the beginning of each run
    public void AddInitialCells(int newCells) {
        initialCells += newCells;
    }

    public int GetInitialCells() {
        return initialCells;
    }

    // Unlocks Additional Player Health during the whole run
    public void AddHealthUpgrade(int healthBonus) {
        healthUpgrade += healthBonus;
    }

    public int GetHealthUpgrade() {
        return healthUpgrade;
    }

    public void AddReviveHealth(int newReviveHealth) {
        reviveHealth += newReviveHealth;
    }

    public int GetReviveHealth() {
        return reviveHealth;
    }

    // Unlocks initial skill upgrades for each world
    public void AddInitialSkillUpgrade(int num, World world) {
        switch (world) {
            case World.BLOOD:
                bloodInitialSkillUpgrade += num;
                break;
            case World.POISON:
                poisonInitialSkillUpgrade += num;
                break;
            case World.LASER:
                laserInitialSkillUpgrade += num;
                break;
        }
    }

    public int GetInitialSkillUpgrade(World world) {
        switch (world) {
            case World.BLOOD:
                return bloodInitialSkillUpgrade;
            case World.POISON:
                return poisonInitialSkillUpgrade;
            case World.LASER:
                return laserInitialSkillUpgrade;
        }

        return 0;
    }

    // Unlocks amount of health restored at the hub
    public void AddHubHealer(int newValue) {
        hubHealer += newValue;
    }

    public int GetHubHealer() {
        return hubHealer;
    }

    // Unlocks shop discount
    public void AddShopDiscount(int newValue) {
        shopDiscount += newValue;
    }

    public int GetShopDiscount() {
        return shopDiscount;
    }

    // Unlocks additional items in the shop
    public void AddAdditionalShopPerc(int newValue) {
        additionalShopPerc += newValue;
    }

    public int GetAdditionalShopPerc() {
        return additionalShopPerc;
    }

    // Unlocks refresh price reduction
    public void ReduceShopRefreshPrice(int newValue) {
        shopRefreshPrice -= newValue;
    }

    public int GetShopRefreshPrice() {
        return shopRefreshPrice;
    }

    // Unlocks spike damage reduction
    public int GetSpikesDamageReduction() {
        return spikesDamageReduction;
    }

    public void AddSpikesDamageReduction(int newValue) {
        spikesDamageReduction += newValue;
    }

    // Unlocks blood slow reduction
    public int GetBloodSlowReduction() {
        return bloodSlowReduction;
    }

    public void AddBloodSlowReduction(int newValue) {
        bloodSlowReduction += newValue;
    }

    // Unlocks poison pools damage reduction
    public int GetPoisonDamageReduction() {
        return poisonDamageReduction;
    }

    public void AddPoisonDamageReduction(int newValue) {
        poisonDamageReduction += newValue;
    }

    // Unlocks poison pools speed reduction
    public int GetPoisonSpeedReduction() {
        return poisonSpeedReduction;
    }

    public void AddPoisonSpeedReduction(int newValue) {
        poisonSpeedReduction += newValue;
    }

    // Unlocks laser traps damage reduction
    public int GetLaserTrapDamageReduction() {
        return laserTrapDamageReduction;
    }

    public void AddLaserTrapDamageReduction(int newValue) {
        laserTrapDamageReduction += newValue;
    }

    // Unlocks laser traps speed reduction
    public int GetLaserTrapSpeedReduction() {
        return laserTrapSpeedReduction;
    }

    public void AddLaserTrapSpeedReduction(int newValue) {
        laserTrapSpeedReduction += newValue;
    }

    // Unlocks additional player alterations during the whole run
    public void AddInitialAlterations(int num) {
        // Adds to the starting value of 2 instead of replacing it.
        initialAlterations += num;
    }

    public int GetInitialAlterations() {
        return initialAlterations;
    }

    // Unlocks special skill bonus percentage
    public int GetSpecialSkillBonusPerc() {
        return specialSkillBonusPerc;
    }

    public void AddSpecialSkillBonusPerc(int newValue) {
        specialSkillBonusPerc += newValue;
    }

    // Unlocks orb healing bonus
    public void AddHealthOrbBonus(int newBonus) {
        healthOrbBonus += newBonus;
    }

    public int GetHealthOrbBonus() {
        return healthOrbBonus;
    }

    // Unlocks cells orb bonus
    public void AddCellsOrbBonus(int newBonus) {
        // Stores newBonus as the current value, so a second call replaces the first instead of
        // adding to it.
        cellsOrbBonus = newBonus;
    }

    public int GetCellsOrbBonus() {
        return cellsOrbBonus;
    }

    // Unlocks stat orb bonus
    public void AddStatOrbBonus(int newBonus, MutationFamily mutationFamily) {
        switch (mutationFamily) {
            case MutationFamily.Damage:
                damageStatOrbBonus += newBonus;
                break;
            case MutationFamily.Deflect:
                deflectStatOrbBonus += newBonus;
                break;
            case MutationFamily.Support:
                supportStatOrbBonus += newBonus;
                break;
        }
    }

    public int GetStatOrbBonus(MutationFamily mutationFamily) {
        switch (mutationFamily) {
            case MutationFamily.Damage:
                return damageStatOrbBonus;
            case MutationFamily.Deflect:
                return deflectStatOrbBonus;
            case MutationFamily.Support:
                return supportStatOrbBonus;
        }
        return 0;
    }
    #endregion

    #region Challenges
    public bool IsChallengeUnlocked(int id) {
        return challengesUnlocked.Contains(id);
    }

    // Add new challenges to unlocked challenges list
    public void AddChallengeToUnlocked(int id, bool saveData) {
        if (!IsChallengeUnlocked(id)) {
            UnlockChallenge(id);
        }

        if (saveData) {
            progressionManager.GetDataToSave().challenges[id] = 1;
            progressionManager.SaveGame();

            eventBus.Publish(new OnChallengeCompleted(id));
            RunManager.Instance.GetUIManager().GetPopUpsUI().ActivateQuestPopUp(id);
        }
    }

    /// <summary>
    /// Records the id and then grants the reward tied to it: an artifact skill, a character variant
    /// or, for ids 96 to 98, a whole character. Ids without a case are recorded but grant nothing.
    /// </summary>
    private void UnlockChallenge(int id) {
        challengesUnlocked.Add(id);

        int challengeValue = GetChallengesValue(id);
        switch (id) {
            case 0: // Completed Blood trial
                progressionManager.UnlockArtifactSkill((int)ArtifactSkillsList.Eradicator_Boomerang_PickUpAlteration, true);
                break;
            case 1: // Boomerang kills after deflect
                progressionManager.UnlockVariant(CharacterType.Eradicator, CharacterVariant.Beta);
                break;
            case 2: // Damage with a boomerang
                progressionManager.UnlockVariant(CharacterType.Eradicator, CharacterVariant.Gamma);
                break;
            case 3: // Different enemies kills with a boomerang
                progressionManager.UnlockArtifactSkill((int)ArtifactSkillsList.Eradicator_Boomerang_DeflectedDamage, true);
                break;
            case 12: // Completed Toxic trial
                progressionManager.UnlockArtifactSkill((int)ArtifactSkillsList.Slasher_ThrowSword_PickUpAlteration, true);
                break;
            case 13: // Sword kills
                progressionManager.UnlockVariant(CharacterType.Slasher, CharacterVariant.Gamma);
                break;
            case 14: // Boss kill with a time lapse
                progressionManager.UnlockVariant(CharacterType.Slasher, CharacterVariant.Beta);
                break;
            case 15: // Sword kills with activated active
                progressionManager.UnlockArtifactSkill((int)ArtifactSkillsList.Slasher_ThrowSword_MultiSword, true);
                break;
            case 24: // Completed Laser trial
                progressionManager.UnlockArtifactSkill((int)ArtifactSkillsList.Gunslinger_ShootSpecial_PickUpAlteration, true);
                break;
            case 25: // Projectile kills after being deflected
                progressionManager.UnlockVariant(CharacterType.Gunslinger, CharacterVariant.Beta);
                break;
            case 26: // Turret kills
                progressionManager.UnlockVariant(CharacterType.Gunslinger, CharacterVariant.Gamma);
                break;
            case 27: // Boss defeated without lossing energy
                progressionManager.UnlockArtifactSkill((int)ArtifactSkillsList.Gunslinger_ShootSpecial_Traps, true);
                break;
            case 36: // Boss defeated without lossing health
                progressionManager.UnlockArtifactSkill((int)ArtifactSkillsList.Spark_ThrowOrb_OrbitingOrb, true);
                break;
            case 37: // Orb kills while orbiting
                progressionManager.UnlockVariant(CharacterType.Spark, CharacterVariant.Beta);
                break;
            case 38:
                progressionManager.UnlockArtifactSkill((int)ArtifactSkillsList.Spark_ThrowOrb_OrderlyOrbs, true);
                break;
            case 39:
                progressionManager.UnlockVariant(CharacterType.Spark, CharacterVariant.Gamma);
                break;
            // Unlocking characters after all world's bosses defeated
            case 96:
                progressionManager.UnlockCharacter(CharacterType.Slasher);
                break;
            case 97:
                progressionManager.UnlockCharacter(CharacterType.Spark);
                break;
            case 98:
                progressionManager.UnlockCharacter(CharacterType.Gunslinger);
                break;
        }
    }

    // Update challenges progression
    public void UpdateChallengeProgression() {
        progressionManager.GetDataToSave().challengesProgression = challengesProgression;
    }

    public ChallengesProgression GetChallengesProgression() {
        return challengesProgression;
    }

    // Get challenge value by id
    public int GetChallengesValue(int id) {
        if (id >= unlocksData.challengesUnlocks.Count) {
            return -1;
        }

        if (unlocksData.challengesUnlocks[id].data.Count > 0) {
            return unlocksData.challengesUnlocks[id].data[0];
        }

        return -1;
    }

    public void SetChallengesProgression(ChallengesProgression newProgression) {
        challengesProgression = newProgression;
    }
    #endregion

    #region Virus unlocks
    /// <summary>
    /// Stores a new VirusUnlock built from the given one. Calling it twice with the same family
    /// adds two entries.
    /// </summary>
    public void InitializeVirusUnlocks(VirusUnlock unlock) {
        virusUnlocks.Add(new VirusUnlock(unlock));
    }

    /// <summary>
    /// Publishes the purchase before searching, so the event goes out even when no entry matches.
    /// It grants the reward for the current tier before moving to the next one. For example, with
    /// three tiers and currentUnlock 2, it grants tier 2, moves to 3 and returns false. With no
    /// entry for the family, it returns false.
    /// </summary>
    public bool UnlockVirusUnlock(MutationFamily virusUnlockType) {
        eventBus.Publish(new OnVirusUnlockPurchased(virusUnlockType));
        for (int i = 0; i < virusUnlocks.Count; i++) {
            if (virusUnlocks[i].unlockType == virusUnlockType) {
                progressionManager.UnlockNeutralSkill(GetVirusUnlockReward(virusUnlockType), true);
                virusUnlocks[i].currentUnlock++;
                virusUnlocks[i].progress = 0;
                // returns false if unlocked, true if not completed
                return virusUnlocks[i].currentUnlock < GetVirusUnlockQuantity(virusUnlockType);
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first entry for the family, or null when there is none.
    /// </summary>
    public VirusUnlock GetVirusUnlock(MutationFamily virusUnlockType) {
        for (int i = 0; i < virusUnlocks.Count; i++) {
            if (virusUnlocks[i].unlockType == virusUnlockType) {
                return virusUnlocks[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Finds the library entry whose name equals the enum name, such as "Damage", and the family's
    /// progress entry. In both loops the last match wins. The reward is the mutation value at the
    /// current tier index.
    /// </summary>
    public int GetVirusUnlockReward(MutationFamily virusUnlockType) {
        VirusUnlockData unlockData = new VirusUnlockData();
        VirusUnlock unlock = new VirusUnlock();

        for (int i = 0; i < unlocksData.mutations.Count; i++) {
            if (unlocksData.mutations[i].name == virusUnlockType.ToString()) {
                unlockData = unlocksData.mutations[i];
            }
        }

        for (int i = 0; i < virusUnlocks.Count; i++) {
            if (virusUnlocks[i].unlockType == virusUnlockType) {
                unlock = virusUnlocks[i];
            }
        }

        return unlockData.mutation[unlock.currentUnlock];
    }

    /// <summary>
    /// The number of tiers is the length of the mutation list in the library entry whose name
    /// matches the family.
    /// </summary>
    public int GetVirusUnlockQuantity(MutationFamily virusUnlockType) {
        VirusUnlockData unlockData = new VirusUnlockData();
        for (int i = 0; i < unlocksData.mutations.Count; i++) {
            if (unlocksData.mutations[i].name == virusUnlockType.ToString()) {
                unlockData = unlocksData.mutations[i];
            }
        }
        return unlockData.mutation.Count;
    }

    /// <summary>
    /// The price rises linearly with the tiers already bought. For example, a cost of 100 with an
    /// increase of 50 at currentUnlock 2 gives 200. Special uses its own cost and increase fields.
    /// </summary>
    public int GetVirusUnlockPrice(MutationFamily virusUnlockType) {
        VirusUnlock unlock = new VirusUnlock();
        for (int i = 0; i < virusUnlocks.Count; i++) {
            if (virusUnlocks[i].unlockType == virusUnlockType) {
                unlock = virusUnlocks[i];
            }
        }
        if (virusUnlockType != MutationFamily.Special) {
            return (int)(generalConfig.mutationShop.normalCost + (unlock.currentUnlock * generalConfig.mutationShop.normalInc));
        }

        return (int)(generalConfig.mutationShop.specialCost + (unlock.currentUnlock * generalConfig.mutationShop.specialInc));
    }

    /// <summary>
    /// A family with no entry counts as completed. Otherwise it is completed once currentUnlock
    /// reaches the tier count.
    /// </summary>
    public bool IsVirusUnlockCompleted(MutationFamily virusUnlockType) {
        VirusUnlock unlock = GetVirusUnlock(virusUnlockType);
        return unlock == null || !(unlock.currentUnlock < GetVirusUnlockQuantity(virusUnlockType));
    }

    /// <summary>
    /// True only when all four families are completed.
    /// </summary>
    public bool IsAllVirusUnlockCompleted() {
        bool damage = IsVirusUnlockCompleted(MutationFamily.Damage);
        bool deflect = IsVirusUnlockCompleted(MutationFamily.Deflect);
        bool support = IsVirusUnlockCompleted(MutationFamily.Support);
        bool special = IsVirusUnlockCompleted(MutationFamily.Special);

        return damage && deflect && support && special;
    }
    #endregion

    #region Events
    /// <summary>
    /// Credits the starting cells from upgrades at every run start and resets the per-run Spark
    /// boss count. The other per-feat trackers are not reset here.
    /// </summary>
    private void OnRunStarted(OnRunStarted eventData) {
        AppController.Instance.GetProgressionManager().EarnCells(GetInitialCells());
        worldBossesKilled = 0;
    }

    /// <summary>
    /// Counts a finished world toward its trial only when the active character matches: Blood with
    /// Eradicator, Poison with Slasher, Laser with Gunslinger. For example, with a threshold of 3,
    /// the third Blood world finished as Eradicator unlocks challenge 0. The counter goes into the
    /// save data before the threshold check.
    /// </summary>
    private void OnWorldFinished(OnWorldFinished eventData) {
        switch (eventData.WorldFinished) {
            case World.BLOOD:
                if (!IsChallengeUnlocked(0) && RunManager.Instance.GetActivePlayer().GetCharacterType() == CharacterType.Eradicator) {
                    challengesProgression.livingEntrailsCompleted++;
                    UpdateChallengeProgression();
                    if (challengesProgression.livingEntrailsCompleted >= unlocksData.challengesUnlocks[0].data[0]) {
                        AddChallengeToUnlocked(0, true);
                    }
                }
                break;
            case World.POISON:
                if (!IsChallengeUnlocked(12) && RunManager.Instance.GetActivePlayer().GetCharacterType() == CharacterType.Slasher) {
                    challengesProgression.toxicSeaCompleted++;
                    UpdateChallengeProgression();
                    if (challengesProgression.toxicSeaCompleted >= unlocksData.challengesUnlocks[12].data[0]) {
                        AddChallengeToUnlocked(12, true);
                    }
                }
                break;
            case World.LASER:
                if (!IsChallengeUnlocked(24) && RunManager.Instance.GetActivePlayer().GetCharacterType() == CharacterType.Gunslinger) {
                    challengesProgression.magneticFieldsCompleted++;
                    UpdateChallengeProgression();
                    if (challengesProgression.magneticFieldsCompleted >= unlocksData.challengesUnlocks[24].data[0]) {
                        AddChallengeToUnlocked(24, true);
                    }
                }
                break;
        }

        // Spark's challenge 36 can also be reached from the count of completed worlds that
        // RunManager reports. OnEnemyDeath checks the same id against boss kills, so either path
        // may unlock it.
        if (!IsChallengeUnlocked(36) && RunManager.Instance.GetWorldsCompleted() >= unlocksData.challengesUnlocks[36].data[0] && RunManager.Instance.GetActivePlayer().GetCharacterType() == CharacterType.Spark) {
            AddChallengeToUnlocked(36, true);
        }
    }

    /// <summary>
    /// Turret kills are counted per room, so challenge 26 needs its whole threshold inside a single
    /// room.
    /// </summary>
    private void OnRoomFinished(OnRoomFinished eventData) {
        if (RunManager.Instance.GetActivePlayer().GetCharacterType() == CharacterType.Gunslinger && !IsChallengeUnlocked(26)) {
            turretKills = 0;
        }
    }

    /// <summary>
    /// Hits without a damage source are skipped. Only boomerang hits from the player's main weapon
    /// add to the combo. The cast relies on the Boomerang damage type coming from a
    /// BoomerangBehaviour. For example, with a threshold of 100, hits of 40, 35 and 30 reach 105
    /// and unlock challenge 2 on the third hit.
    /// </summary>
    private void OnEnemyHit(OnEnemyHit eventData) {
        if (eventData.DamageSource == null) { return; }
        if (!IsChallengeUnlocked(2) && eventData.DamageSource.GetDamageType() == DamageType.Boomerang && ((BoomerangBehaviour)eventData.DamageSource).GetId() == RunManager.Instance.GetActivePlayer().GetMainWeaponId()) {
            boomerangDamageCombo += eventData.DamageSource.GetDamage();
            if (boomerangDamageCombo >= unlocksData.challengesUnlocks[2].data[0]) {
                AddChallengeToUnlocked(2, true);
            }
        }
    }

    private void OnEnemyDeath(OnEnemyDeath eventData) {
        // The boss checks run before the damage source test, so a boss death counts even without a
        // source.
        if (eventData.IsBoss()) {
            if (!IsChallengeUnlocked(36) && RunManager.Instance.GetActivePlayer().GetCharacterType() == CharacterType.Spark) {
                worldBossesKilled++;
                if (worldBossesKilled >= unlocksData.challengesUnlocks[36].data[0]) {
                    AddChallengeToUnlocked(36, true);
                }
            }

            // The elapsed fight time is the run timer minus timeTrialBoss. For example, a fight
            // started at 300 s and ended at 350 s passes a 60 s limit.
            if (!IsChallengeUnlocked(14) && RunManager.Instance.GetActivePlayer().GetCharacterType() == CharacterType.Slasher && RunManager.Instance.GetRunTimerInSeconds() - timeTrialBoss <= unlocksData.challengesUnlocks[14].data[0]) {
                AddChallengeToUnlocked(14, true);
            }

            // energyTrialBoss is still true only if the energy never ran out after the fight
            // began.
            if (!IsChallengeUnlocked(27) && energyTrialBoss && RunManager.Instance.GetActivePlayer().GetCharacterType() == CharacterType.Gunslinger) {
                AddChallengeToUnlocked(27, true);
            }

            if (!IsChallengeUnlocked(38) && perfectBoss && RunManager.Instance.GetActivePlayer().GetCharacterType() == CharacterType.Spark) {
                AddChallengeToUnlocked(38, true);
            }
        }

        // The character-specific checks below need a damage source to tell what made the kill.
        if (eventData.DamageSource == null) { return; }
        switch (RunManager.Instance.GetActivePlayer().GetCharacterType()) {
            case CharacterType.Eradicator:
                if (eventData.DamageSource.GetDamageType() == DamageType.Boomerang) {
                    BoomerangBehaviour boomerangBehaviour = (BoomerangBehaviour)eventData.DamageSource;
                    // Kills by the main boomerang while boomerangDeflected is set count toward a
                    // saved total. The flag stays set from a parry until the next grab.
                    if (!IsChallengeUnlocked(1) && boomerangBehaviour.GetId() == RunManager.Instance.GetActivePlayer().GetMainWeaponId() && boomerangDeflected) {
                        challengesProgression.deflectedBoomerangKills++;
                        UpdateChallengeProgression();
                        if (challengesProgression.deflectedBoomerangKills >= unlocksData.challengesUnlocks[1].data[0]) {
                            AddChallengeToUnlocked(1, true);
                        }
                    }
                    // Each enemy type counts once per throw, because parries and grabs empty the
                    // list.
                    if (!IsChallengeUnlocked(3) && boomerangBehaviour.GetId() == RunManager.Instance.GetActivePlayer().GetMainWeaponId() && !enemiesKilledWithBoomerang.Contains(eventData.Enemy.GetEnemyType())) {
                        enemiesKilledWithBoomerang.Add(eventData.Enemy.GetEnemyType());
                        if (enemiesKilledWithBoomerang.Count >= unlocksData.challengesUnlocks[3].data[0]) {
                            AddChallengeToUnlocked(3, true);
                        }
                    }
                }
                break;
            case CharacterType.Slasher:
                // Any sword damage source counts here, without a check against the main weapon.
                if (eventData.DamageSource.GetDamageType() == DamageType.Sword && !IsChallengeUnlocked(13)) {
                    challengesProgression.flyingSwordKills++;
                    UpdateChallengeProgression();
                    if (challengesProgression.flyingSwordKills >= unlocksData.challengesUnlocks[13].data[0]) {
                        AddChallengeToUnlocked(13, true);
                    }
                }
                // Every kill with a damage source counts while the active runs, whatever the
                // damage type. The flag is only raised while challenge 15 is locked.
                if (slasherActiveUsed) {
                    slasherActiveKills++;
                }
                break;
            case CharacterType.Gunslinger:
                // The cast relies on the character type check in the switch.
                Gunslinger player = (Gunslinger)RunManager.Instance.GetActivePlayer();

                if (eventData.DamageSource.GetDamageType() == DamageType.Projectile) {
                    ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)eventData.DamageSource;
                    // Only player projectiles flagged as deflected enemy shots add to the saved
                    // count.
                    if (!IsChallengeUnlocked(25) && projectileBehaviour.EnemyProjDeflectedByPlayer) {
                        challengesProgression.deflectedShotgunKills++;
                        UpdateChallengeProgression();
                        if (challengesProgression.deflectedShotgunKills >= unlocksData.challengesUnlocks[25].data[0]) {
                            AddChallengeToUnlocked(25, true);
                        }
                    }
                }

                // The turret check asks the Gunslinger about the source id, with no damage type
                // filter.
                if (!IsChallengeUnlocked(26) && player.IsDamageSourceFromTurret(eventData.DamageSource.GetId())) {
                    turretKills++;
                    if (turretKills >= unlocksData.challengesUnlocks[26].data[0]) {
                        AddChallengeToUnlocked(26, true);
                    }
                }

                break;
            case CharacterType.Spark:
                Spark spark = (Spark)RunManager.Instance.GetActivePlayer();

                if (eventData.DamageSource.GetDamageType() == DamageType.MagicOrb) {
                    MagicOrbBehaviour magicOrbBehaviour = (MagicOrbBehaviour)eventData.DamageSource;
                    // Only kills by orbs in the Orbit state count toward the saved orbit total.
                    if (!IsChallengeUnlocked(37) && magicOrbBehaviour.GetState() == MagicOrbState.Orbit) {
                        challengesProgression.orbitKills++;
                        UpdateChallengeProgression();
                        if (challengesProgression.orbitKills >= unlocksData.challengesUnlocks[37].data[0]) {
                            AddChallengeToUnlocked(37, true);
                        }
                    }
                    // Needs four different orbs in the Going state to kill within data[0] seconds
                    // of the first kill in the window. A repeat orb or a late kill restarts the
                    // window with that orb. For example, with a 2 s window, kills by orbs A, B, C
                    // and D at 120, 120.5, 121 and 121.8 s unlock it.
                    if (!IsChallengeUnlocked(39) && magicOrbBehaviour.GetState() == MagicOrbState.Going) {
                        float timeSinceFirstOrb = RunManager.Instance.GetRunTimerInSeconds() - firstOrbKill;
                        if (!orbsThatKilled.Contains(magicOrbBehaviour) && timeSinceFirstOrb < unlocksData.challengesUnlocks[39].data[0]) {
                            orbsThatKilled.Add(magicOrbBehaviour);
                            // Exactly four orbs are needed, since the list grows one at a time and
                            // is reset on any miss.
                            if (orbsThatKilled.Count == 4) {
                                AddChallengeToUnlocked(39, true);
                            }
                        } else {
                            firstOrbKill = RunManager.Instance.GetRunTimerInSeconds();
                            orbsThatKilled.Clear();
                            orbsThatKilled.Add(magicOrbBehaviour);
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Any hit on Spark while the perfect flag is set clears it for the rest of the fight.
    /// </summary>
    private void OnPlayerHit(OnPlayerHit eventData) {
        if (RunManager.Instance.GetActivePlayer().GetCharacterType() == CharacterType.Spark && perfectBoss) {
            perfectBoss = false;
        }
    }

    /// <summary>
    /// A new active resets the kill count, so each use is judged on its own.
    /// </summary>
    private void OnPlayerActiveUsed(OnPlayerActiveUsed eventData) {
        if (!IsChallengeUnlocked(15) && RunManager.Instance.GetActivePlayer().GetCharacterType() == CharacterType.Slasher) {
            slasherActiveUsed = true;
            slasherActiveKills = 0;
        }
    }

    /// <summary>
    /// The check happens only when the active ends, using the kills made while it ran.
    /// </summary>
    private void OnPlayerActiveFinished(OnPlayerActiveFinished eventData) {
        if (!IsChallengeUnlocked(15) && RunManager.Instance.GetActivePlayer().GetCharacterType() == CharacterType.Slasher) {
            slasherActiveUsed = false;
            if (slasherActiveKills >= unlocksData.challengesUnlocks[15].data[0]) {
                AddChallengeToUnlocked(15, true);
            }
        }
    }

    /// <summary>
    /// A parry that returns the main boomerang marks it as deflected for challenge 1 and starts a
    /// new distinct-type count.
    /// </summary>
    private void OnPlayerParry(OnPlayerParry eventData) {
        if (RunManager.Instance.GetActivePlayer().GetCharacterType() == CharacterType.Eradicator) {
            Eradicator player = (Eradicator)RunManager.Instance.GetActivePlayer();
            if (eventData.DamageSource.GetId() == player.GetMainWeaponId()) {
                boomerangDeflected = true;
                enemiesKilledWithBoomerang.Clear();
            }
        }
    }

    /// <summary>
    /// Grabbing the main boomerang ends a throw and resets the deflected flag, the damage combo and
    /// the type list.
    /// </summary>
    private void OnGrabBoomerang(OnGrabBoomerang eventData) {
        Eradicator player = (Eradicator)RunManager.Instance.GetActivePlayer();
        if (eventData.Boomerang.GetId() == player.GetMainWeaponId()) {
            boomerangDeflected = false;
            boomerangDamageCombo = 0f;
            enemiesKilledWithBoomerang.Clear();
        }
    }

    /// <summary>
    /// Each character sets up its own boss trial at fight start: a start time for Slasher, the
    /// energy flag for Gunslinger and the no-hit flag for Spark.
    /// </summary>
    private void OnBossBattleStarted(OnBossBattleStarted eventData) {
        switch (RunManager.Instance.GetActivePlayer().GetCharacterType()) {
            case CharacterType.Slasher:
                timeTrialBoss = RunManager.Instance.GetRunTimerInSeconds();
                break;
            case CharacterType.Gunslinger:
                energyTrialBoss = true;
                break;
            case CharacterType.Spark:
                perfectBoss = true;
                break;
        }
    }

    /// <summary>
    /// Running out of energy at any point after the fight starts fails challenge 27 for that fight.
    /// </summary>
    private void OnGunslingerEnergyFinished(OnGunslingerEnergyFinished eventData) {
        energyTrialBoss = false;
    }
    #endregion
}
