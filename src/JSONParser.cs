/*
 * Serializable data classes that mirror four JSON config files, plus a MonoBehaviour that loads
 * those files from Resources in Awake and parses each with JsonUtility into public fields.
 * JsonUtility maps JSON keys to fields by exact name: keys with no matching field are ignored, and
 * fields missing from the JSON keep their defaults. Each file is optional; a missing asset only
 * logs a message and leaves that library field as it was.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DataLibrary
{
    /// <summary>
    /// One list per data category. The skill lists split skills into groups that all share
    /// SkillData, so a skill's group comes from which JSON array holds it, not from a field.
    /// </summary>
    public List<PlayerData> players = new List<PlayerData>();
    public List<EnemyData> enemies = new List<EnemyData>();
    public List<SkillData> neutralSkills = new List<SkillData>();
    public List<SkillData> eradicatorSkills = new List<SkillData>();
    public List<SkillData> slasherSkills = new List<SkillData>();
    public List<SkillData> gunslingerSkills = new List<SkillData>();
    public List<SkillData> alterationSkills = new List<SkillData>();
    public List<SkillData> statSkills = new List<SkillData>();
    public List<ChallengeData> challengeRooms = new List<ChallengeData>();
}

[Serializable]
public class CombinationData
{
    public List<int> comb = new List<int>();
}

[Serializable]
public class PlayerData
{
    public string name;
    public int id;
    public int health;
    public float speed;
    public float damage;
    public int activeCharges;
    public float deflectCd;
    public float deflectDuration;
    public float dashRegenTime;
    public float dashDistance;
    public float dashTime;
    public float attackCd;
    public float deflectedBulletDamage;
    public float deflectedBulletSpeed;

    /// <summary>
    /// Unnamed extra numbers, read by position; whatever reads them has to know what each index
    /// means.
    /// </summary>
    public List<float> variables = new List<float>();
}

[Serializable]
public class EnemyData
{
    public string name;
    public int id;
    public int health;
    public float speed;
    public float damage;
    public float contactDamage;
    public bool knockable;
    public float attackRate;
    public float bulletSpeed;
    public float sightMaxDistance;
    public float sightMinDistance;
    public int sightAngle;
    public float stopDistance;
    public float rotationSpeed;
    public float sightDelay;

    public List<float> variables = new List<float>();
}

[Serializable]
public class SkillData
{
    public string name;
    public int id;
    public int rank;
    public int family; 
    public int modAttributeType;
    public List<float> variables = new List<float>();
}

[Serializable]
public class ChallengeData
{
    public int id;
    public List<float> variables = new List<float>();
}

[Serializable]
public class WavesLibrary
{
    public List<WaveEnemyInfo> bloodBase;
    public List<WaveEnemyInfo> bloodNeutral;
    public List<WaveEnemyInfo> poisonBase;
    public List<WaveEnemyInfo> poisonNeutral;
    public List<WaveEnemyInfo> laserBase;
    public List<WaveEnemyInfo> laserNeutral;
}

[Serializable]
public class WaveEnemyInfo
{
    public int id;
    public float points;
    public int keySpawnProb;
}

[Serializable]
public class GeneralLibrary
{
    public PieceGeneratorData pieceGenerator;
    public AlteredStatesData alteredStates;
    public ShopData shop;
    public WaveGenerator waveGenerator;
    public MutationShopData mutationShop;
    public RunData run;
    public List<RewardsData> rewardProbabilities = new List<RewardsData>();
    public List<CurrencyData> currencies = new List<CurrencyData>();
    public List<RewardsQuantityData> rewards = new List<RewardsQuantityData>();
    public List<DifficultyData> difficulty = new List<DifficultyData>();
    public List<TreeMapData> treeMap = new List<TreeMapData>();
}

[Serializable]
public class RunData
{
    public int arenaWaves;
    public int skillsPerWorld;
}

[Serializable]
public class PieceGeneratorData
{
    public int characterSkillPerc;
    public int slotProb;
}

[Serializable]
public class AlteredStatesData
{
    public int pSlowReduction;
    public float pSlowDuration;
    public float pStunDuration;

    public float pPoisonDuration;
    public float pPoisonBarInc;
    public float pPoisonBarDec;
    public float pPoisonResetDelay;
    public float pPoisonDamage;

    public float eKnockForce;
    public float eKnockDamage;
    public float eStunDuration;

    public float eElectrifyDuration;
    public int eElectrifySlowReduction;
    public int eElectrifyDmgPercInc;

    public float ePurifyDuration;
    public float ePurifyDmg;
    public float ePurifyTickTime;

    public float eMarkedDmg;
    public float eMarkedCd;

    public float eRootDuration;
}

[Serializable]
public class RewardsData
{
    public string roomName;
    public int roomType;
    public int specialSkill;
    public int health;
    public int cells;
    public int dna;
    public int statSkill;
    public int virusSamples;
}

[Serializable]
public class ShopData
{
    public int skillSellProb;
    public int statSkillSellProb;
    public int dnaSellProb;
    public int virusSamplesSellProb;

    public int skillPrice;
    public int statSkillPrice;
    public int healthPrice;
    public int dnaPrice;
    public int virusSamplesPrice;
}

[Serializable]
public class CurrencyData
{
    public string currency;
    /// <summary>
    /// Four lists per currency, one for each room kind named by the field. Entries carry no index,
    /// so their position in the JSON array is their only key.
    /// </summary>
    public List<int> combat = new List<int>();
    public List<int> elite = new List<int>();
    public List<int> challenge = new List<int>();
    public List<int> boss = new List<int>();

}

[Serializable]
public class RewardsQuantityData
{
    public string reward;
    /// <summary>
    /// Entries have no index field, so the order of values in the JSON array is the only link
    /// between a value and its world.
    /// </summary>
    public List<int> world = new List<int>();
}

[Serializable]
public class DifficultyData
{
    public string value;
    public List<int> world = new List<int>();
}

[Serializable]
public class TreeMapData
{
    public string nodeType;
    public List<int> world = new List<int>();
}

[Serializable]
public class WaveGenerator
{ 
    public float normalBase;
    public float normalInc;
    public float normalNodeMult;

    public float eliteBase;
    public float eliteCost;
    public float eliteInc;
    public float eliteNodeMult;

    public float wavesBase;
    public float wavesCost;
    public float wavesInc;
    public float wavesNodeMult;

    public float randomness;
}

[Serializable]
public class MutationShopData
{
    public float normalCost;
    public float normalInc;
    public float specialCost;
    public float specialInc;
}

[Serializable]
public class UnlocksLibrary
{
    public List<UnlockData> dnaUnlocks = new List<UnlockData>();
    public List<CharChallengeData> challengesUnlocks = new List<CharChallengeData>();
    public List<VirusUnlockData> mutations = new List<VirusUnlockData>();
}

[Serializable]
public class UnlockData
{
    public string name;
    public int unlockType;
    public float unlock;
    public string keyName;
    public string keyDesc;
    public List<int> dna = new List<int>();

}

[Serializable]
public class CharChallengeData
{
    public string name;
    public int unlock;
    public List<int> data = new List<int>();
}

[Serializable]
public class VirusUnlockData
{
    public string name;
    public List<int> mutation = new List<int>();
}

public class JSONParser : MonoBehaviour
{
    /// <summary>
    /// Public so other components can read the parsed data through a reference to this component;
    /// the loaded values also show in the Inspector during play mode.
    /// </summary>
    public DataLibrary dataLibrary;
    public WavesLibrary wavesLibrary;
    public GeneralLibrary generalLibrary;
    public UnlocksLibrary unlocksLibrary;

    /// <summary>
    /// Parsing in Awake makes the data ready before Start methods run when the scene loads.
    /// </summary>
    private void Awake()
    {
        /* Data Library JSON */
        TextAsset fileData = Resources.Load("statsData") as TextAsset;
        /* Waves Library JSON */
        TextAsset fileWave = Resources.Load("waves") as TextAsset;
        /* General Library JSON */
        TextAsset fileGeneral = Resources.Load("generalConfig") as TextAsset;
        /* Unlocks Library JSON */
        TextAsset fileUnlocks = Resources.Load("unlocks") as TextAsset;

        // A null asset only logs a message, so dataLibrary keeps whatever value it already had,
        // and readers must cope with data that did not load.
        if (fileData != null)
        {
            // FromJson builds a new object, which replaces any values serialized on this
            // component.
            dataLibrary = JsonUtility.FromJson<DataLibrary>(fileData.text);
        }
        else
        {
            Debug.Log("Error loading Data Library from Resources");
        }

        if (fileWave != null)
        {
            wavesLibrary = JsonUtility.FromJson<WavesLibrary>(fileWave.text);
        }
        else
        {
            Debug.Log("Error loading Waves Library from Resources");
        }

        if (fileGeneral != null)
        {
            generalLibrary = JsonUtility.FromJson<GeneralLibrary>(fileGeneral.text);
        }
        else
        {
            Debug.Log("Error loading General Library from Resources");
        }

        if (fileUnlocks != null)
        {
            unlocksLibrary = JsonUtility.FromJson<UnlocksLibrary>(fileUnlocks.text);
        }
        else
        {
            Debug.Log("Error loading Unlocks Library from Resources");
        }
    }
}
