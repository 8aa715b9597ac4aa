/*
 * Base for skills driven by DNA pieces. Awake caches the managers and subscribes to piece
 * placement, world load, and room start and end. InitData must then supply the skill's data, since
 * derived Start methods read skillData.variables. Room start and end call the StartSkill and
 * StopSkill hooks, and every piece placement calls UpdateSkillStackValues so derived skills
 * recompute values from GetMaxSkillCount. Overrides of OnDestroy must call this one so the four
 * subscriptions are dropped.
 */
using Dorradex.Managers;
using Localization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Skill : MonoBehaviour
{
    protected StatsManager statsManager;
    protected PoolManager poolManager;
    protected SoundtrackManager soundTrackManger;
    protected EventManager eventManager;
    protected WaveManager waveManager;
    protected PlayerBehaviour player;
    protected Transform playerRoot;

    protected GeneralLibrary generalLibrary;
    protected List<SkillData> skillLibrary;
    protected SkillData skillData;

    protected int id;
    protected int dataId;
    protected string skillNameKey;
    protected string skillDescKey;
    protected string skillBonusKey;
    protected string localizationKeyName;

    protected Sprite skillIcon;

    /// <summary>
    /// Every DnaPiece carrying this skill, added by InitData and AddPiece; GetMaxSkillCount reads
    /// their close-piece counts.
    /// </summary>
    private List<DnaPiece> pieces;

    private SkillType skillType;
    private MutationFamily mutationFamily;
    protected AlterationFamily alterationFamily;

    private void Awake()
    {
        soundTrackManger = AppController.Instance.GetSoundtrackManager();
        eventManager = AppController.Instance.GetEventManager();
        poolManager = RunManager.Instance.GetPoolManager();
        player = RunManager.Instance.GetActivePlayer();
        generalLibrary = AppController.Instance.GetStatsManager().GetGeneralLibrary();
        statsManager = AppController.Instance.GetStatsManager();
        playerRoot = RunManager.Instance.GetPlayerRoot();
        // OnWorldLoaded fetches this again for each new world, and FindCloseEnemies tolerates a
        // null one.
        waveManager = WorldManager.Instance.GetWaveManager();

        pieces = new List<DnaPiece>();

        eventManager.Subscribe<OnDnaPiecePlaced>(OnDnaPiecePlaced);
        eventManager.Subscribe<OnWorldLoaded>(OnWorldLoaded);
        eventManager.Subscribe<OnRoomStarted>(OnRoomStarted);
        eventManager.Subscribe<OnRoomFinished>(OnRoomFinished);
    }

    protected virtual void OnDestroy()
    {
        eventManager.Unsubscribe<OnDnaPiecePlaced>(OnDnaPiecePlaced);
        eventManager.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
        eventManager.Unsubscribe<OnRoomStarted>(OnRoomStarted);
        eventManager.Unsubscribe<OnRoomFinished>(OnRoomFinished);
    }

    public virtual void InitData(SkillSO skillSO, DnaPiece pieceRef)
    {
        this.id = skillSO.id;
        this.skillType = skillSO.type;
        this.mutationFamily = skillSO.mutationFamily;
        this.alterationFamily = skillSO.alterationFamily;
        this.skillIcon = skillSO.icon;
        // Each call adds its piece, so calling InitData for a second piece also reloads the data
        // and rebuilds the keys.
        pieces.Add(pieceRef);
        skillData = statsManager.GetSkillData(id, skillType);
        this.localizationKeyName = skillType.ToString().ToLower();
        // Example: a type that prints as Alteration with id 4 gives skill_alteration_4_name, _desc
        // and _bonus.
        this.skillNameKey = "skill_" + localizationKeyName + "_" + id + "_name";
        this.skillDescKey = "skill_" + localizationKeyName + "_" + id + "_desc";
        this.skillBonusKey = "skill_" + localizationKeyName + "_" + id + "_bonus";

    }

    protected List<EnemyBehaviour> FindCloseEnemies(Vector3 position, float range)
    {
        List<EnemyBehaviour> foundEnemies = new List<EnemyBehaviour>();

        // Without a wave manager an empty list is returned.
        if (waveManager != null)
        {
            foundEnemies = waveManager.GetClosestEnemies(position, range);
        }
        
        return foundEnemies;
    }

    /// <summary>
    /// Takes the largest close-piece count among this skill's pieces, not their sum: counts 1, 3
    /// and 2 give 3. With no pieces the result is 0, which the derived skills treat as inactive.
    /// </summary>
    protected int GetMaxSkillCount()
    {
        int maxCount = 0;

        if(pieces != null)
        {
            for (int i = 0; i < pieces.Count; i++)
            {
                int count = pieces[i].GetClosePiecesCount();
                if (count > maxCount)
                {
                    maxCount = count;
                }
            }
        }

        return maxCount;
    }

    protected bool IsDSFromSkill(DamageSource ds)
    {
        // Any skill id other than -1 counts as coming from a skill, and a null source counts as
        // not.
        if (ds != null && ds.GetSkillId() != -1)
        {
            return true;
        }

        return false;
    }

    public void SetVariablesToLocalizeText(LocalizeTM localize)
    {
        for (int i = 0; i < skillData.variables.Count; i++)
        {
            // Placeholders are indexed: with variables 10 and 5, <0> becomes 10 and <1> becomes 5.
            string keyToReplace = "<" + i + ">";
            string replacement = skillData.variables[i].ToString();
            localize.ReplaceText(keyToReplace, replacement);
        }
    }

    protected void SkillParry(ProjectileBehaviour proj)
    {
        // The id must be set before publishing, so that IsDSFromSkill accepts the projectile in
        // every OnSkillParry handler.
        proj.ChangeSkillId(id);
        eventManager.Publish(new OnSkillParry(proj));
    }

    #region Events

    private void OnWorldLoaded(OnWorldLoaded eventData)
    {
        waveManager = WorldManager.Instance.GetWaveManager();
    }

    private void OnRoomStarted(OnRoomStarted eventData)
    {
        StartSkill();
    }

    private void OnRoomFinished(OnRoomFinished eventData)
    {
        StopSkill();
    }

    private void OnDnaPiecePlaced(OnDnaPiecePlaced eventData)
    {
        // Runs for every placement on the grid, not only for this skill's pieces, so each skill
        // recomputes its values then.
        UpdateSkillStackValues();
    }

    protected virtual void StartSkill()
    { 
    }

    protected virtual void StopSkill()
    {
    }

    protected virtual void UpdateSkillStackValues()
    {
    }

    #endregion

    #region Geters

    public int GetId()
    {
        return id;
    }

    public string GetSkillNameKey()
    {
        return skillNameKey;
    }

    public string GetDescriptionKey()
    {
        return skillDescKey;
    }

    public string GetBonusKey()
    {
        return skillBonusKey;
    }

    public void SetLocalizationKeyName(string keyName)
    {
        // Only stores the name. Keys already built in InitData are not rebuilt, so the new name
        // reaches only keys built by a later InitData.
        this.localizationKeyName = keyName;
    }

    public SkillType GetSkillType()
    {
        return skillType;
    }

    public MutationFamily GetMutationFamily()
    {
        return mutationFamily;
    }

    public AlterationFamily GetAlterationFamily()
    {
        return alterationFamily;
    }

    public List<DnaPiece> GetPieces()
    {
        // Returns the live list, so changes made by callers affect GetMaxSkillCount.
        return pieces;
    }

    public void AddPiece(DnaPiece piece)
    {
        pieces.Add(piece);
    }

    public Sprite GetIcon()
    {
        return skillIcon;
    }

    #endregion
}
