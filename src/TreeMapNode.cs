/*
 * A map node component that holds its room type, its chosen reward and its links to other nodes.
 * SetNodeType sets the node's background colour and icon from the tree map manager's icon set.
 * SetNodeReward picks a reward using the general library's tier weights for this room type, then
 * spawns that reward's mesh under content.rewardRoot. Because of ExecuteAlways, Update keeps one
 * LineRenderer per connected node while editing; Awake and OnEnable turn that off in play mode.
 * VirusUnlock is a small serializable record of a MutationFamily with two counters.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;

/// <summary>
/// Pairs a MutationFamily with an unlock counter and a progress counter; the three constructors
/// build it empty, fresh or as a copy.
/// </summary>
[System.Serializable]
public class VirusUnlock
{
    public MutationFamily unlockType;
    public int currentUnlock;
    public int progress;

    /// <summary>
    /// Leaves every field at its default: the enum's zero value and 0 for both counters.
    /// </summary>
    public VirusUnlock()
    {

    }

    public VirusUnlock(MutationFamily newFamily)
    {
        unlockType = newFamily;
        currentUnlock = 0;
        progress = 0;
    }

    /// <summary>
    /// Copies all three fields from virus; passing null throws a NullReferenceException on the
    /// first field read.
    /// </summary>
    public VirusUnlock(VirusUnlock virus)
    {
        unlockType = virus.unlockType;
        currentUnlock = virus.currentUnlock;
        progress = virus.progress;
    }
}

/// <summary>
/// Makes Awake, OnEnable and Update run in the editor too, which is what lets the connection lines
/// follow nodes while the map is being laid out.
/// </summary>
[ExecuteAlways]
public class TreeMapNode : MonoBehaviour
{
    [Header("CONNECTIONS")]
    [SerializeField] private bool UPDATE_LINES = true;


    [Header("NODES")]
    [SerializeField] private List<TreeMapNode>          connectedNodes;
    /// <summary>
    /// A neighbour's InitializeLines reads this and tints its line to this node green.
    /// </summary>
    public bool completed;  
    public int nodeId;

    [Header("ROOM")]
    [SerializeField] private RoomType                   roomType;
    [SerializeField] private int                        questRoomId;
    [SerializeField] private RewardItemType             rewardType;
    /// <summary>
    /// Clones of referenceLine parented to this node, destroyed and rebuilt by UpdateLines whenever
    /// their count stops matching connectedNodes.
    /// </summary>
    [SerializeField] private List<LineRenderer>         connectionLines;
    [SerializeField] private LineRenderer               referenceLine;
    [SerializeField] private TreeMapNodeContent         content;
    /// <summary>
    /// The object currently spawned under content.rewardRoot; it is destroyed before each new
    /// spawn.
    /// </summary>
    GameObject                                          rewardMesh;

    #region Lines
    LineRenderer[] lines;

    void Awake()
    {
        // Detect if the game is running or in edit mode
        if (Application.isPlaying)
        {
            UPDATE_LINES = false;
        }
        else
        {
            UPDATE_LINES = true;
        }
    }
    #endregion
    void Start()
    {
    }

    void Update()
    {
        // In play mode the flag is false, so line endpoints are not moved at runtime.
        if(UPDATE_LINES)
            UpdateLines();
    }

    /// <summary>
    /// Returns the list itself, so a caller that edits it changes this node's connections.
    /// </summary>
    public List<TreeMapNode> GetConnectedNodes()
    {
        return connectedNodes;
    }
    public void TeleportToRoom()
    {       
        // Asks WorldManager for a random room of this node's type and questRoomId, then teleports
        // there with this node's rewardType.
        WorldManager.Instance.TeleportToRoom(WorldManager.Instance.GetRandomRoom(roomType, questRoomId), rewardType, false); 
    }

    /// <summary>
    /// NO_TYPE only resets the background to white and keeps whatever icon sprite was there before;
    /// any value not listed changes no visuals.
    /// </summary>
    public void SetNodeType(RoomType roomType)
    {
        this.roomType = roomType;

        switch (roomType)
        {
            case RoomType.COMBAT:
                content.background.color = new Color32(255, 255, 255, 255);
                content.icon.sprite = RunManager.Instance.GetTreeMapManager().GetIcons().combatSprite;
                break;
            case RoomType.ELITE_COMBAT:
                content.background.color = new Color32(255, 0, 0, 255);
                content.icon.sprite = RunManager.Instance.GetTreeMapManager().GetIcons().eliteCombatSprite;
                break;
            case RoomType.CHALLENGE:
                content.background.color = new Color32(200, 0, 200, 255);
                content.icon.sprite = RunManager.Instance.GetTreeMapManager().GetIcons().challengeSprite;
                break;
            case RoomType.SHOP:
                content.background.color = new Color32(0, 255, 0, 255);
                content.icon.sprite = RunManager.Instance.GetTreeMapManager().GetIcons().shopSprite;
                break;
            case RoomType.QUEST:
                content.background.color = new Color32(0, 200, 200, 255);
               content.icon.sprite = RunManager.Instance.GetTreeMapManager().GetIcons().questSprite;
                break;
            case RoomType.NO_TYPE:
                content.background.color = new Color32(255, 255, 255, 255);
                break;
            case RoomType.BOSS:
                content.background.color = new Color32(0, 0, 0, 255);
                content.icon.sprite = RunManager.Instance.GetTreeMapManager().GetIcons().bossSprite;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Returns NoItem without spawning a mesh when the list is null or empty, or when no library
    /// entry matches this node's room type.
    /// </summary>
    public RewardItemType SetNodeReward(List<RewardItemType> availableRewards = null)
    {
        rewardType = RewardItemType.NoItem;

        if (availableRewards == null) return rewardType;
        if (availableRewards.Count == 0) return rewardType;

        // Get TIER probabilities from the general library
        List<RewardsData> rewardLibrary = AppController.Instance.GetStatsManager().GetGeneralLibrary().rewardProbabilities;

        // Get Correct tier from type of room...
        for (int i = 0; i < rewardLibrary.Count; i++)
        {
            // If several library entries match, each one rolls again and respawns the mesh, so the
            // last match decides the reward.
            if (roomType == (RoomType)rewardLibrary[i].roomType)
            {
                RewardsData tierProbabilities = rewardLibrary[i];


                // The pick is uniform over the whole list, non-skill entries included; for
                // example, [Health, DamageSkill] gives each a 50% chance.
                if (availableRewards.Contains(RewardItemType.DamageSkill) || availableRewards.Contains(RewardItemType.SupportSkill)  ||  availableRewards.Contains(RewardItemType.DeflectSkill))
                {
                    // Choose only between the available rewards...
                    rewardType = ChooseRandomSkillReward(availableRewards);
                }
                else
                {
                    // When no roll can give one of the available rewards, the node gets none, as
                    // with an empty list.
                    if (!CanRollAny(availableRewards, tierProbabilities.health, tierProbabilities.cells, tierProbabilities.dna, tierProbabilities.statSkill)) return rewardType;

                    if (availableRewards.Count > 0)
                    {
                        // Keeps rolling until the result is one of the available rewards.
                        // rewardType starts as NoItem, so the loop only ends when NoItem is in the
                        // list or a rolled type is.
                        while (!availableRewards.Contains(rewardType))
                        {
                            rewardType = ChooseRandomReward(tierProbabilities.health, tierProbabilities.cells, tierProbabilities.dna, tierProbabilities.statSkill, tierProbabilities.virusSamples);
                        }
                    }
                }

                // When the list contains NoItem the while loop never runs, so this is called with
                // NoItem; a null result from CreateReward is handled inside.
                InstantiateRewardMesh(rewardType);
            
            }
        }

        return rewardType;
    }
    /// <summary>
    /// Rolls 0..99 against stacked cumulative weights; with health 30 and cells 20, 0..29 gives
    /// Health and 30..49 gives Cells. Any roll past the sum of the four weights falls through to
    /// Virus, so the virusSamples weight is not read here.
    /// </summary>
    private RewardItemType ChooseRandomReward(int health, int cells, int dna, int stat, int worldDna)
    {
        int id = Random.Range(0, 100);


        // The weights act as stacked thresholds, so sums over 100 squeeze the later bands: with
        // health 60 and cells 50, Cells gets 40 rolls and Dna, StatSkill and Virus get none.
        if (id <  health)
        {
            return RewardItemType.Health;
        }
        else if (id < health + cells)
        {
            return RewardItemType.Cells;
        }
        else if (id < health + cells + dna)
        {
            return RewardItemType.Dna;
        }else if(id< health + cells + dna + stat)
        {
            return RewardItemType.StatSkill;
        }
        return RewardItemType.Virus;
    }

    /// <summary>
    /// Without this check, a list that no band can produce would leave the while loop in
    /// SetNodeReward rolling forever; it returns true at the first listed type it finds.
    /// </summary>
    private bool CanRollAny(List<RewardItemType> rewards, int health, int cells, int dna, int stat)
    {
        // Mirrors the bands of ChooseRandomReward for every roll from 0 to 99.
        for (int id = 0; id < 100; id++)
        {
            RewardItemType rolled = id < health ? RewardItemType.Health
                : id < health + cells ? RewardItemType.Cells
                : id < health + cells + dna ? RewardItemType.Dna
                : id < health + cells + dna + stat ? RewardItemType.StatSkill
                : RewardItemType.Virus;
            if (rewards.Contains(rolled)) return true;
        }
        return false;
    }

    /// <summary>
    /// Random.Range with ints excludes the upper bound, so the index runs from 0 to Count-1;
    /// SetNodeReward has already returned on an empty list.
    /// </summary>
    private RewardItemType ChooseRandomSkillReward(List<RewardItemType> availableSkills)
    {
        int id = Random.Range(0, availableSkills.Count);
        return availableSkills[id];
    }

    /// <summary>
    /// The new mesh is parented to content.rewardRoot and its local position is zeroed, so it sits
    /// at the root's origin.
    /// </summary>
    void InstantiateRewardMesh(RewardItemType rewardType)
    {
        // If we already instantiated a mesh, clean it up first
        if (rewardMesh != null)
        {
            CleanUpReward();
        }


        rewardMesh = RunManager.Instance.CreateReward(rewardType, content.rewardRoot.transform);

        if (rewardMesh != null)
        {
            rewardMesh.transform.localPosition = Vector3.zero;

        }
    }

    void CleanUpReward()
    {
        // Destroy takes effect at the end of the frame, and rewardMesh is reassigned right after
        // this call.
        Destroy(rewardMesh);
    }

    /// <summary>
    /// Throws ArgumentOutOfRangeException when nodePos is outside connectionLines.
    /// </summary>
    private LineRenderer ReturnLineBasedOnNode(int nodePos)
    {
        return connectionLines[nodePos];
    }

    ///////////
    /// Lines....
    //////
    private void OnEnable()
    {
        // Detect if the game is running or in edit mode
        if (Application.isPlaying)
        {
            // Repeats Awake's choice, so re-enabling the component resets the flag again.
            UPDATE_LINES = false;
        }
        else
        {
            UPDATE_LINES = true;
        }
    }

    /// <summary>
    /// Writes by index i while appending, so connectionLines must start empty; UpdateLines calls
    /// ClearLines first. A line keeps referenceLine's colours unless its neighbour is completed.
    /// </summary>
    private void InitializeLines()
    {
        if (connectedNodes.Count == 0)
        {
            return;
        }

        for (int i = 0; i < connectedNodes.Count; i++)
        {
            LineRenderer newLine = Instantiate(referenceLine, transform);
            connectionLines.Add(newLine);

            connectionLines[i].SetPosition(0, transform.position);
            connectionLines[i].SetPosition(1, connectedNodes[i].transform.position);

            if (connectedNodes[i].completed)
            {
                connectionLines[i].startColor = new Color32(0, 255, 0, 255);
                connectionLines[i].endColor = new Color32(0, 255, 0, 255);
            }
        }
    }

    private void ClearLines()
    {
        if (connectionLines.Count <= 0)
        {
            return;
        }
        
        for (int i = 0; i < connectionLines.Count; i++)
        {

                // DestroyImmediate is used because this runs in edit mode, where deferred Destroy
                // is not allowed.
                DestroyImmediate(connectionLines[i].gameObject);
        }
        
        connectionLines.Clear();
    }
    
    /// <summary>
    /// Example: with 2 connected nodes and 3 lines, all 3 lines are destroyed and 2 are rebuilt;
    /// then both endpoints are set from current world positions, so lines follow nodes as they are
    /// dragged.
    /// </summary>
    private void UpdateLines()
    {
        if (connectedNodes.Count != connectionLines.Count)
        {
            ClearLines();
            InitializeLines();

            
        }

        if(connectionLines.Count != 0)
        {
            for (int i = 0; i < connectedNodes.Count; i++)
            {
                connectionLines[i].SetPosition(0, transform.position);
                connectionLines[i].SetPosition(1, connectedNodes[i].transform.position);
            }

        }
    }

    public void ShowReward(bool newState)
    {
        // For NoItem nothing happens, so the reward root keeps whatever active state it had.
        if (rewardType != RewardItemType.NoItem)
        {
            content.rewardRoot.SetActive(newState);
        }
    }


    public void ShowIcon(bool newState)
    {
        content.icon.gameObject.SetActive(newState);
    }

    public RoomType GetRoomType()
    {
        return roomType;
    }

    public RewardItemType GetRewardType() { return rewardType; }

    public SpriteRenderer GetBackground()
    {
        return content.background;
    }

    public SpriteRenderer GetIcon()
    {
        return content.icon;
    }

    public SpriteRenderer GetBorder()
    {
        return content.border;
    }

    public ParticleSystem GetSelectedPS()
    {
        return content.selectedPS;
    }

    public MMFeedbacks GetAvailableFeedback()
    {
        return content.availableFeedback;
    }

    /// <summary>
    /// Returns the live list, so edits by a caller change what UpdateLines compares and rebuilds.
    /// </summary>
    public List<LineRenderer> GetLines()
    {
        return connectionLines;
    }
}
