/*
 * Looks up data records by id in the libraries held by the JSON parser and hands those libraries
 * out. Each lookup is a linear scan that returns the first record with a matching id, or null when
 * none matches. GetSkillData first picks the skill list from the SkillType.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatsManager : MonoBehaviour
{
    [SerializeField] private JSONParser parser;

    /// <summary>
    /// If several enemies share an id, the lowest index wins.
    /// </summary>
    public EnemyData GetEnemyData(int id)
    {
        for (int i = 0; i < parser.dataLibrary.enemies.Count; i++)
        {
            if (parser.dataLibrary.enemies[i].id == id)
            {
                return parser.dataLibrary.enemies[i];
            }
        }

        return null;
    }

    public PlayerData GetPlayerData(int id)
    {
        for (int i = 0; i < parser.dataLibrary.players.Count; i++)
        {
            if (parser.dataLibrary.players[i].id == id)
            {
                return parser.dataLibrary.players[i];
            }
        }

        return null;
    }

    public SkillData GetSkillData(int id, SkillType skillType)
    {
        // Any SkillType other than the three handled below keeps this empty list, so the loop
        // never runs and the method returns null.
        List<SkillData> skillData = new List<SkillData>();

        if (skillType == SkillType.Neutral)
        {
            skillData = parser.dataLibrary.neutralSkills;
        }
        else if (skillType == SkillType.Alteration)
        {
            skillData = parser.dataLibrary.alterationSkills;
        }
        else if(skillType == SkillType.Stat)
        {
            skillData = parser.dataLibrary.statSkills;
        }

        for (int i = 0; i < skillData.Count; i++)
        {
            if (skillData[i].id == id)
            {
                return skillData[i];
            }
        }

        return null;
    }

    /// <summary>
    /// These accessors return what the parser currently holds; they do no lookup or loading of
    /// their own.
    /// </summary>
    public DataLibrary GetDataLibrary()
    {
        return parser.dataLibrary;
    }

    public WavesLibrary GetWavesLibrary()
    {
        return parser.wavesLibrary;
    }

    public GeneralLibrary GetGeneralLibrary()
    {
        return parser.generalLibrary;
    }
    public UnlocksLibrary GetUnlocksLibrary()
    {
        return parser.unlocksLibrary;
    }
}
