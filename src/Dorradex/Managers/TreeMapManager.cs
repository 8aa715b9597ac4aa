/*
 * Builds and runs a branching room map for each world. When a world loads, it picks that world's
 * tree, types the rooms row by row from progression percentages and puts the cursor on the start
 * node. The player hovers or clicks nodes with the mouse, polled in Update, or steps between them
 * with controller actions that are bound while the TreeMap input map is active. SelectNode accepts
 * only children of currentNode, moves the cursor there and teleports to that room; currentNode,
 * availableNodes and highlightedNode are the state all of these paths share. Bus handlers restyle
 * borders and lines when the map opens or a node is picked, and after each room they roll skill or
 * stat rewards onto the next choices.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Dorradex.Managers
{
    /// <summary>
    /// Awake fetches both the event bus and the input manager from AppController.Instance, so that
    /// instance must exist before this component wakes.
    /// </summary>
    public class TreeMapManager : MonoBehaviour
    {
        /// <summary>
        /// Per-world setup from the inspector: the tree root that is toggled on load and unload,
        /// how many skill rewards the world can still hand out, the start node whose children form
        /// the first row, and groups of candidate shop nodes.
        /// </summary>
        [System.Serializable]
        struct WorldTree
        {
            public GameObject worldTree;
            public int skillsRewarded;
            public TreeMapNode firstNode;
            public List<ShopNodeGroup> nodeShops;
        }
        /// <summary>
        /// One group of candidate nodes; InitializeTreeNodes turns one random member of each group
        /// into a shop.
        /// </summary>
        [System.Serializable]
        struct ShopNodeGroup
        {
            public List<TreeMapNode> nodeShops;
        }
        /// <summary>
        /// Sprites per room type, handed to other code through GetIcons.
        /// </summary>
        [System.Serializable]
        public struct TreeMapIcons
        {
            public Sprite combatSprite;
            public Sprite eliteCombatSprite;
            public Sprite challengeSprite;
            public Sprite shopSprite;
            public Sprite questSprite;
            public Sprite bossSprite;
        }

        #region Variables
        /// <summary>
        /// Cached in Awake and used to bind and unbind the TreeMap actions.
        /// </summary>
        private InputManager inputManager;

        /// <summary>
        /// Set on a left mouse press over a node; a later release over a node selects only when
        /// this is set.
        /// </summary>
        private bool nodeSelected;

        private IEventBus eventBus;
        /// <summary>
        /// Copy of the worlds entry chosen in OnWorldLoaded; since WorldTree is a struct,
        /// decrementing skillsRewarded here leaves the list entry unchanged.
        /// </summary>
        private WorldTree currentWorld;

        [SerializeField]
        private List<WorldTree> worlds;
        /// <summary>
        /// Nodes gathered by the last InitializeTreeNodes pass; used to clear highlights and
        /// borders and as the start of the length count.
        /// </summary>
        private List<TreeMapNode> nodes;
        /// <summary>
        /// Children of currentNode, the only nodes the player may highlight or select; an empty
        /// list means the current node has no exits.
        /// </summary>
        private List<TreeMapNode> availableNodes;
        private TreeMapNode currentNode;
        private TreeMapNode highlightedNode;
        /// <summary>
        /// Percent chances read from progression; whatever is left of 100 after both becomes the
        /// challenge chance.
        /// </summary>
        private int basicCombatPerc;
        private int eliteCombatPerc;

        /// <summary>
        /// Blocks the dev-key bypass in SelectNode for two seconds after it is used.
        /// </summary>
        private bool waitToSelectNode;

        [Header("TREE COMPONENTS")]
        [SerializeField]
        private TreeCamera treeCamera;
        [SerializeField]
        private GameObject treeMapRoot;
        [SerializeField]
        private GameObject playerCursor;

        [Header("TREE PROPERTIES")]
        [SerializeField]
        private Vector3 cursorOffset;
        [SerializeField]
        private TreeMapIcons treeMapIcons;

        /// <summary>
        /// Number of nodes along the map, set by GetMapLength; the skill chance spreads the
        /// remaining skill rewards across it.
        /// </summary>
        public int mapLength;

        [Header("NODE REWARDS")]
        public int skillPercentage;
        public int skillPercentageInc;

        [Header("LINES COLORS")]
        [SerializeField]
        private Color completedColor;
        #endregion

        #region MONO
        private void Awake()
        {
            // Every subscription made here is removed again in OnDestroy, and OnRunCompleted drops
            // most of them earlier.
            eventBus = AppController.Instance.GetEventManager();
            eventBus.Subscribe<OnRoomFinished>(OnRoomFinished);
            eventBus.Subscribe<OnInputChanged>(OnInputChanged);
            eventBus.Subscribe<OnInputMapSwitched>(OnInputMapSwitched);
            eventBus.Subscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Subscribe<OnWorldUnloaded>(OnWorldUnloaded);
            eventBus.Subscribe<OnTreeMapActivated>(OnTreeMapActivated);
            eventBus.Subscribe<OnTreeMapNodeSelected>(OnTreeMapNodeSelected);
            eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);

            nodes = new List<TreeMapNode>();
            inputManager = AppController.Instance.GetInputManager();

        }

        void Update()
        {
            // Mouse hover and clicks are polled only while the TreeMap map is on and a mouse is in
            // use; controllers go through the bound actions instead.
            if (AppController.Instance.GetInputManager().IsInputMapEnabled("TreeMap"))
            {
                if (!AppController.Instance.GetInputManager().UsingController())
                {
                    CheckMouseRaycast();
                }
            }

        }

        private void OnDestroy()
        {
            // Returns early when the app controller is already gone, skipping all unbinding.
            if(AppController.Instance ==  null)
            {
                return;
            }

            // Unbinds the same handlers OnInputMapSwitched binds, so no action calls back into
            // this destroyed object.
            inputManager.GetInputMap("TreeMap").FindAction("Select", false).performed -= SelectNodeWithController;
            inputManager.GetInputMap("TreeMap").FindAction("Up", false).started -= GoNodeAbove;
            inputManager.GetInputMap("TreeMap").FindAction("Down", false).started -= GoNodeBelow;
            inputManager.GetInputMap("TreeMap").FindAction("Pause", false).performed -= OpenPauseMenu;
            inputManager.GetInputMap("TreeMap").FindAction("DNA", false).performed -= OpenDNAMenu;

            eventBus.Unsubscribe<OnRoomFinished>(OnRoomFinished);
            eventBus.Unsubscribe<OnTreeMapNodeSelected>(OnTreeMapNodeSelected);
            eventBus.Unsubscribe<OnTreeMapActivated>(OnTreeMapActivated);
            eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
            eventBus.Unsubscribe<OnInputMapSwitched>(OnInputMapSwitched);
            eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
            eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Unsubscribe<OnWorldUnloaded>(OnWorldUnloaded);
        }
        #endregion

        #region TREE METHODS

        /// <summary>
        /// Creates the new Tree generated so the player can select new room nodes
        /// </summary>
        private void InitializeTreeNodes()
        {
            // Rebuilds the list; the basic and elite chances are read once here and used by every
            // roll in this pass.
            nodes.Clear();
            basicCombatPerc = AppController.Instance.GetProgressionManager().GetTreeMapProgressionOnCurrentWorld("basicCombatProb");
            eliteCombatPerc = AppController.Instance.GetProgressionManager().GetTreeMapProgressionOnCurrentWorld("eliteCombatProb");

            // The start node stays untyped; typing begins with its children.
            currentNode.SetNodeType(RoomType.NO_TYPE);

            // Shops are placed before the walk, and since the walk rolls only nodes still NO_TYPE,
            // these keep their shop type.
            foreach (var nodeShop in currentWorld.nodeShops)
            {
                nodeShop.nodeShops[Random.Range(0, nodeShop.nodeShops.Count)].SetNodeType(RoomType.SHOP);
            }


            List<TreeMapNode> currentRow = new List<TreeMapNode>();
            List<TreeMapNode> currentDepth = new List<TreeMapNode>();
            currentDepth = CopyTreeMapNodeList(currentNode.GetConnectedNodes());

            // Walks the tree breadth-first, one depth at a time. currentRow is the row being typed,
            // and currentDepth collects its distinct children by nodeId. This row-by-row order is
            // what lets the same-type run checks compare nodes that sit side by side in a row.
            do
            {
                currentRow = CopyTreeMapNodeList(currentDepth);

                currentDepth.Clear();

                foreach (var rowNode in currentRow)
                {
                    foreach (var childNode in rowNode.GetConnectedNodes())
                    {
                        // Rows can share children, so duplicates are filtered by nodeId to type
                        // each child once.
                        if (!CheckNodeExistInNodeList(childNode, currentDepth))
                        {
                            currentDepth.Add(childNode);
                        }
                    }
                }


                // A row with no children is the last row; only its first node becomes the boss,
                // and the walk ends.
                if (currentDepth.Count == 0)
                {
                    currentRow[0].SetNodeType(RoomType.BOSS);
                    nodes.Add(currentRow[0]);
                    break;
                }



                int sameValue = 0;

                // The first node of a row has no left neighbor to check; in the first two steps of
                // the first world it is forced to COMBAT.
                if (currentRow[0].GetRoomType() == RoomType.NO_TYPE)
                {
                    RoomType rowRoomType = IsFromFirstTwoSteps(currentRow[0])
                        ? RoomType.COMBAT
                        : ReturnRoomTypeBasedOnPerc();


                    currentRow[0].SetNodeType(rowRoomType);
                    // sameValue starts at 1 so the first node counts toward a run and the loop
                    // begins after it; if the first node was already typed, such as a shop, the
                    // loop starts at 0 and only records it.
                    sameValue++;
                    nodes.Add(currentRow[0]);
                }

                for (int i = sameValue; i < currentRow.Count; i++)
                {
                    bool noLoop = false;
                    RoomType rolledRoomType = RoomType.NO_TYPE;

                    if (currentRow[i].GetRoomType() == RoomType.NO_TYPE)
                    {

                        // Rerolls until the type passes the run rules below.
                        do
                        {
                            rolledRoomType = ReturnRoomTypeBasedOnPerc();

                            if (i != 0)
                            {
                                // Compares each new type with the node to its left to limit runs
                                // of the same type.
                                sameValue = rolledRoomType == currentRow[i - 1].GetRoomType() ? sameValue + 1 : 0;
                            }

                            // Example: with the first node COMBAT, sameValue is 1; a second COMBAT
                            // makes 2 and is kept, a third makes 3 and is rerolled, and stepping
                            // back leaves 2 for the next roll. A CHALLENGE that matches its left
                            // neighbor is always rerolled.
                            if (sameValue >= 3 || (sameValue >= 1 && rolledRoomType == RoomType.CHALLENGE))
                            {
                                noLoop = false;
                                sameValue = (sameValue != 0) ? sameValue - 1 : 0;
                            }
                            else
                            {
                                noLoop = true;
                            }

                            nodes.Add(currentRow[i]);

                        } while (!noLoop);

                        // In the first two steps the rolled type only feeds the run count; the
                        // node itself becomes COMBAT.
                        RoomType newRoomType = IsFromFirstTwoSteps(currentRow[i])
                            ? RoomType.COMBAT
                            : rolledRoomType;

                        currentRow[i].SetNodeType(newRoomType);

                    }
                    else
                    {
                        nodes.Add(currentRow[i]);
                    }
                }

            } while (currentDepth.Count > 0);

            // Length and skill chance rely on the nodes list, so they run after the walk has
            // filled it.
            GetMapLength();
            ChooseSkillPercentage(true);
        }

        /// <summary>
        /// Copies the Tree Map Node list
        /// </summary>
        /// <param name="listToCopy">the list to be copied</param>
        /// <returns>a new list based on the given list</returns>
        private List<TreeMapNode> CopyTreeMapNodeList(List<TreeMapNode> listToCopy)
        {
            // Holds the same node references in a new list, so clearing currentDepth afterwards
            // does not empty currentRow.
            List<TreeMapNode> newList = new List<TreeMapNode>();
            foreach (var item in listToCopy)
            {
                newList.Add(item);
            }

            return newList;
        }

        /// <summary>
        /// Matches by nodeId rather than by reference; an empty list gives false.
        /// </summary>
        private bool CheckNodeExistInNodeList(TreeMapNode node, List<TreeMapNode> list)
        {
            foreach (var item in list)
            {
                if(item.nodeId == node.nodeId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// On open, OnTreeMapActivated restyles the nodes through UpdateTreeMapUI, and the
        /// lowest-id available node is highlighted.
        /// </summary>
        public void ActivateTreeMap(bool newState)
        {
            treeMapRoot.SetActive(newState);

            if (newState)
            {
                eventBus.Publish(new OnTreeMapActivated());
                HighlightFirstNode();
            }
            else
            {
                eventBus.Publish(new OnTreeMapDeactivated());
            }
        }

        private void GetMapLength()
        {
            // Counts links from nodes[0] and adds one to count nodes instead; a chain of five
            // nodes has four links, giving 5. nodes must not be empty.
            mapLength = RecursiveLength(nodes[0], 0);
            mapLength++;
        }

        /// <summary>
        /// Calculates the depth of the Tree Map
        /// </summary>
        /// <param name="node">node to start from</param>
        /// <param name="length">starting depth is 0</param>
        private int RecursiveLength(TreeMapNode node, int length)
        {
            // Only the first child is followed at each step.
            if (node.GetConnectedNodes().Count != 0)
            {
                length++;
                length = RecursiveLength(node.GetConnectedNodes()[0], length);
            }

            return length;
        }

        #endregion

        #region PLAYER METHODS

        /// <summary>
        /// Shows Popup with information about a particular node
        /// </summary>
        /// <param name="newNode">new selected node</param>
        private void HighlightNode(TreeMapNode newNode)
        {
            // Does nothing for the node already highlighted or for a node that is not a child of
            // currentNode.
            if (highlightedNode != newNode && availableNodes.Contains(newNode))
            {
                var popUp = RunManager.Instance.GetUIManager().GetPopUpsUI();
                // Clears every node's particles and the popup first, so only one node glows at a
                // time.
                RemoveHighlightFromNodes();

                highlightedNode = newNode;

                if (!newNode.GetSelectedPS().isPlaying)
                {
                    newNode.GetSelectedPS().Play();
                }

                // Quest and shop nodes get no reward popup; others show one anchored to the node
                // with offsets 0 and -4.
                if (newNode.GetRoomType() != RoomType.QUEST && newNode.GetRoomType() != RoomType.SHOP)
                {
                    popUp.SetRewardInfoPopUp(true, highlightedNode.GetRewardType(), highlightedNode.gameObject, 0f, -4f);
                }
            }
        }

        /// <summary>
        /// Stops highlight of particles and info pop up
        /// </summary>
        private void RemoveHighlightFromNodes()
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].GetSelectedPS().isPlaying)
                {
                    nodes[i].GetSelectedPS().Stop();
                    nodes[i].GetSelectedPS().Clear();
                }
            }

            RunManager.Instance.GetUIManager().GetPopUpsUI().SetRewardInfoPopUp(false,
                    RewardItemType.Cells, null, 0f, 0f);

            // Cleared so the next HighlightNode call is not skipped as a repeat.
            highlightedNode = null;
        }
        
        /// <summary>
        /// Selects the first node from the available node and marks it as highlighted
        /// </summary>
        private void HighlightFirstNode()
        {
            // Picks the available node with the lowest nodeId, so ids 7, 5, 6 pick 5;
            // availableNodes must hold at least one node.
            int firstId = availableNodes[0].nodeId;
            int index = 0;

            for (int i = 1; i < availableNodes.Count; i++)
            {
                if(availableNodes[i].nodeId < firstId)
                {
                    firstId = availableNodes[i].nodeId;
                    index = i;
                }
            }

            HighlightNode(availableNodes[index]);
        }

        /// <summary>
        /// Selects a new node and sends the player to it 
        /// </summary>
        /// <param name="newNode">new selected node</param>
        private void SelectNode(TreeMapNode newNode)
        {
            if (newNode != null)
            {
                bool viableNode = false;

                // Accepts only children of currentNode.
                for (int i = 0; i < availableNodes.Count; i++)
                {
                    if (newNode == availableNodes[i])
                    {
                        viableNode = true;
                    }
                }
                // With dev keys on, any node is accepted once, and the bypass stays blocked until
                // GoEverywhereSetup runs two seconds later; Invoke finds that method by its name
                // string, so the two must match.
                if (AppController.Instance.GetDevKeys().DevKeysEnabled() && !waitToSelectNode)
                {
                    viableNode = true;
                    waitToSelectNode = true;
                    Invoke("GoEverywhereSetup", 2f);
                }

                if (viableNode)
                {
                    // Published before currentNode changes so listeners receive the node being
                    // left; OnTreeMapNodeSelected uses it to recolor that node's lines.
                    eventBus.Publish(new OnTreeMapNodeSelected(currentNode, newNode));
                    currentNode = newNode;
                    // The new node's children become the next choices; RemoveHighlightFromNodes
                    // then clears highlightedNode.
                    availableNodes = newNode.GetConnectedNodes();
                    RemoveHighlightFromNodes();
                    TravelToNode(newNode);
                }
            }
        }

        /// <summary>
        /// Moves the player cursor to the selected node and loads that room
        /// </summary>
        /// <param name="newNode">new selectec node</param>
        private void TravelToNode(TreeMapNode newNode)
        {
            MovePlayerCursor(newNode);
            newNode.TeleportToRoom();
        }

        /// <summary>
        /// Returns a new room type based on the percentage that was set in the
        /// Tree Map
        /// </summary>
        /// <returns>a new Room Type</returns>
        private RoomType ReturnRoomTypeBasedOnPerc()
        {
            // Range is 0 to 99. With basic 60 and elite 25, 0–59 gives COMBAT, 60–84 ELITE_COMBAT
            // and 85–99 CHALLENGE; if both sum to 100 or more, CHALLENGE cannot come up.
            int randomNumber = Random.Range(0, 100);

            if (randomNumber >= (basicCombatPerc + eliteCombatPerc))
            {
                return RoomType.CHALLENGE;
            }
            else if(randomNumber >= basicCombatPerc)
            {
                return RoomType.ELITE_COMBAT;
            }
            else
            {
                return RoomType.COMBAT;
            }
        }

        /// <summary>
        /// Updates the colors of the current node and the available ones
        /// Removes the border of the old nodes
        /// </summary>
        private void UpdateTreeMapUI()
        {
            // Marks the current node as done, then clears every border so only the current node's
            // children get one back.
            currentNode.GetBackground().color = completedColor;            

            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].GetBorder().enabled = false;
            }

            // This local hides the field but holds the same set, the children of currentNode.
            List<TreeMapNode> availableNodes = currentNode.GetConnectedNodes();

            for (int i = 0; i < availableNodes.Count; i++)
            {
                availableNodes[i].GetBorder().enabled = true;
                availableNodes[i].GetAvailableFeedback().PlayFeedbacks();
                availableNodes[i].ShowReward(true);
            }

            // The current node's lines are recolored as completed.
            if(currentNode.GetLines().Count > 0)
            {
                var lines = currentNode.GetLines();

                for (int i = 0; i < lines.Count; i++)
                {
                    lines[i].startColor = completedColor;
                    lines[i].endColor = completedColor;
                }
            }
        }
        #endregion

        #region STAT/SKILL
        /// <summary>
        /// Calculates the skill percentage of the skill rewards based on how many
        /// skill rewards remain and how many nodes were completed
        /// </summary>
        private void ChooseSkillPercentage(bool firstNode)
        {
            // A chance is set only when the world has between one and mapLength skill rewards
            // left; otherwise it is 0.
            if(currentWorld.skillsRewarded < (mapLength + 1)
                && currentWorld.skillsRewarded != 0)
            {
                // Spreads the remaining rewards over the nodes left: with 3 rewards, mapLength 9
                // and 0 nodes done, 3 / (10 − 0) = 0.3 gives 30. The float divisor prevents
                // integer division, and the result is also the step added after each room without
                // a skill reward.
                skillPercentageInc = (int)(100f * 
                    (currentWorld.skillsRewarded / ((mapLength + 1f) - RunManager.Instance.GetNodesCompleted())));
                skillPercentage = skillPercentageInc;
            }
            else
            {
                skillPercentage = 0;
            }
        }

        #endregion

        #region HELPERS
        /// <summary>
        /// Moves the player cursor to the new node
        /// </summary>
        /// <param name="newNode">new node</param>
        private void MovePlayerCursor(TreeMapNode newNode)
        {
            // Places the cursor at the node's world position plus cursorOffset.
            var newPosition = newNode.transform.position;
            newPosition += cursorOffset;

            playerCursor.transform.position = newPosition;
        }

        /// <summary>
        /// Checks if the given Tree Node is from the first two steps of the tree map
        /// </summary>
        /// <returns>True if it's part of them</returns>
        private bool IsFromFirstTwoSteps(TreeMapNode node)
        {
            // Applies only before any world is completed; the set covers the start node's children
            // and their children, and it is rebuilt on each call.
            if(RunManager.Instance.GetWorldsCompleted() == 0)
            {
                List<TreeMapNode> firstNodes = new List<TreeMapNode>();
                List<TreeMapNode> firstRow = currentWorld.firstNode.GetConnectedNodes();

                for (int i = 0; i < firstRow.Count; i++)
                {
                    firstNodes.Add(firstRow[i]);
                    for (int j = 0; j < firstRow[i].GetConnectedNodes().Count; j++)
                    {
                        firstNodes.Add(firstRow[i].GetConnectedNodes()[j]);
                    }
                }
                if (firstNodes.Contains(node))
                {
                    return true;
                }
            }


            return false;
        }

        /// <summary>
        /// Check for a raycast between the camera and the mouse and gets the node
        /// the player selected
        /// </summary>
        private void CheckMouseRaycast()
        {
            RaycastHit hit;
            // Casts up to 100 units and hits only colliders on the Menu Mouse Raycast layer.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 100, LayerMask.GetMask("Menu Mouse Raycast")))
            {
                HighlightNode(hit.collider.gameObject.GetComponent<TreeMapNode>());

                // A click needs a press and a release while over a node; the release selects
                // whichever node is under the pointer at that moment.
                if (Input.GetMouseButtonDown(0))
                {
                    nodeSelected = true;
                }

                if (Input.GetMouseButtonUp(0) && nodeSelected)
                {
                    SelectNode(hit.collider.gameObject.GetComponent<TreeMapNode>());
                    nodeSelected = false;
                }
            }
            else
            {
                // With the pointer off every node, the highlight and popup are dropped.
                RemoveHighlightFromNodes();
            }
        }

        /// <summary>
        /// Selects the node the player is currently highlighting if using a controller
        /// </summary>
        private void SelectNodeWithController(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                SelectNode(highlightedNode);
            }
        }

        /// <summary>
        /// Selects the node above the highlighted one
        /// </summary>
        private void GoNodeAbove(InputAction.CallbackContext context)
        {
            if (context.started)
            {
                // Relies on nodes in a row having consecutive ids: Up looks for an id one lower,
                // and if none is available the highlight stays where it is; highlightedNode must
                // be set.
                for (int i = 0; i < availableNodes.Count; i++)
                {
                    if(availableNodes[i].nodeId == (highlightedNode.nodeId - 1))
                    {
                        HighlightNode(availableNodes[i]);
                    }
                }
            }
        }

        /// <summary>
        /// The Pause and DNA actions open the pause screen on its general or DNA tab.
        /// </summary>
        private void OpenPauseMenu(InputAction.CallbackContext obj)
        {
            if (obj.performed)
            {
                RunManager.Instance.GetUIManager().GetPauseUI().Enable(PauseScreen.GENERAL);
            }
        }

        private void OpenDNAMenu(InputAction.CallbackContext obj)
        {
            if (obj.performed)
            {
                RunManager.Instance.GetUIManager().GetPauseUI().Enable(PauseScreen.DNA);
            }
        }

        /// <summary>
        /// Selects the node below the highlighted one
        /// </summary>
        private void GoNodeBelow(InputAction.CallbackContext context)
        {
            if (context.started)
            {
                for (int i = 0; i < availableNodes.Count; i++)
                {
                    // Down looks for an id one higher, mirroring GoNodeAbove.
                    if (availableNodes[i].nodeId == (highlightedNode.nodeId + 1))
                    {
                        HighlightNode(availableNodes[i]);
                    }
                }
            }
        }

        public Vector3 GetPlayerCursorPosition()
        {
            return playerCursor.transform.position;
        }

        /// <summary>
        /// True when the current node has no children, meaning the player stands in the last row.
        /// </summary>
        public bool IsPlayerInLastRoom()
        {
            if(availableNodes.Count == 0)
            {
                return true;
            }

            return false;
        }

        public TreeMapIcons GetIcons()
        {
            return treeMapIcons;
        }
        
        /// <summary>
        /// Returns a random CHALLENGE node if any, otherwise a random ELITE_COMBAT, otherwise a
        /// random COMBAT, and null when none of these are present, for example only shops or
        /// quests. diffList is reused only while empty, so tiers never mix.
        /// </summary>
        public TreeMapNode GetMostDifficultNodeFromList(List<TreeMapNode> nodeList)
        {
            List<TreeMapNode> diffList = new List<TreeMapNode>();

            for (int i = 0; i < nodeList.Count; i++)
            {
                if(nodeList[i].GetRoomType() == RoomType.CHALLENGE)
                {
                    diffList.Add(nodeList[i]);
                }
            }

            if(diffList.Count > 0)
            {
                return diffList[Random.Range(0, diffList.Count)];
            }


            for (int i = 0; i < nodeList.Count; i++)
            {
                if (nodeList[i].GetRoomType() == RoomType.ELITE_COMBAT)
                {
                    diffList.Add(nodeList[i]);
                }
            }

            if (diffList.Count > 0)
            {
                return diffList[Random.Range(0, diffList.Count)];
            }

            for (int i = 0; i < nodeList.Count; i++)
            {
                if (nodeList[i].GetRoomType() == RoomType.COMBAT)
                {
                    diffList.Add(nodeList[i]);
                }
            }

            if (diffList.Count > 0)
            {
                return diffList[Random.Range(0, diffList.Count)];
            }

            return null;
        }
        #endregion

        #region EVENT LISTENERS
        /// <summary>
        /// Highlights the first node when switching to a controller, removes the highlight otherwise
        /// </summary>
        /// <param name="eventData">controller</param>
        private void OnInputChanged(OnInputChanged eventData)
        {
            // Acts only while the map is shown.
            if (treeMapRoot.activeSelf)
            {
                if (eventData.IsController())
                {
                    HighlightFirstNode();
                }
                else
                {
                    RemoveHighlightFromNodes();
                }
            }
        }

        private void OnInputMapSwitched(OnInputMapSwitched eventData)
        {
            // Actions are bound when TreeMap becomes the active map and unbound on any other
            // switch.
            if(eventData.NewInputMap == "TreeMap")
            {
                inputManager.GetInputMap("TreeMap").FindAction("Select", false).performed += SelectNodeWithController;
                inputManager.GetInputMap("TreeMap").FindAction("Up", false).started += GoNodeAbove;
                inputManager.GetInputMap("TreeMap").FindAction("Down", false).started += GoNodeBelow;
                inputManager.GetInputMap("TreeMap").FindAction("Pause", false).performed += OpenPauseMenu;
                inputManager.GetInputMap("TreeMap").FindAction("DNA", false).performed += OpenDNAMenu;
            }
            else
            {
                inputManager.GetInputMap("TreeMap").FindAction("Select", false).performed -= SelectNodeWithController;
                inputManager.GetInputMap("TreeMap").FindAction("Up", false).started -= GoNodeAbove;
                inputManager.GetInputMap("TreeMap").FindAction("Down", false).started -= GoNodeBelow;
                inputManager.GetInputMap("TreeMap").FindAction("Pause", false).performed -= OpenPauseMenu;
                inputManager.GetInputMap("TreeMap").FindAction("DNA", false).performed -= OpenDNAMenu;
            }
        }

        /// <summary>
        /// Initializes the new world tree
        /// </summary>
        private void OnWorldLoaded(OnWorldLoaded eventData)
        {
            if(eventData.WorldLoaded == World.NO_WORLD)
            {
                return;
            }

            // The World value is used as an index into worlds; a value past the end falls back to
            // 0, and 0 during the PROGRESSION stage maps to the last entry instead.
            int index = (int)eventData.WorldLoaded < worlds.Count ? (int)eventData.WorldLoaded : 0;

            if (index == 0 && AppController.Instance.GetProgressionManager().GetGameStage() == GameStage.PROGRESSION)
            {
                index = worlds.Count - 1;
            }

            currentWorld = worlds[index];
            currentWorld.worldTree.SetActive(true);

            // currentNode and availableNodes must be set before InitializeTreeNodes, which types
            // the tree starting from currentNode's children.
            currentNode = currentWorld.firstNode;
            availableNodes = currentWorld.firstNode.GetConnectedNodes();

            InitializeTreeNodes();
            MovePlayerCursor(currentWorld.firstNode);
            treeCamera.MoveCameraToCurrentNode();
            // The map is built hidden and publishes the deactivated event; ActivateTreeMap(true)
            // shows it later.
            ActivateTreeMap(false);
        }

        private void OnWorldUnloaded(OnWorldUnloaded eventData)
        {
            if (eventData.WorldUnloaded == World.NO_WORLD)
            {
                return;
            }

            // Hides the tree of the world that was loaded last.
            currentWorld.worldTree.SetActive(false);
        }

        private void OnRoomFinished(OnRoomFinished eventData)
        {
            // Rolls against skillPercentage; on a hit, the next nodes get skill rewards.
            if(currentWorld.skillsRewarded > 0 && Random.Range(0, 100) < skillPercentage)
            {
                List<RewardItemType> skillRewardTypes = new List<RewardItemType>();
                skillRewardTypes.Add(RewardItemType.DamageSkill);
                skillRewardTypes.Add(RewardItemType.DeflectSkill);
                skillRewardTypes.Add(RewardItemType.SupportSkill);

                TreeMapNode mostDifficultNode = GetMostDifficultNodeFromList(availableNodes);

                for (int i = 0; i < availableNodes.Count; i++)
                {
                    // The returned type is removed so the next node draws from what remains.
                    var reward = availableNodes[i].SetNodeReward(skillRewardTypes);
                    skillRewardTypes.Remove(reward);
                }

                // A skill reward counts as spent only when some next node is a combat, elite or
                // challenge room; otherwise the chance just grows.
                if (mostDifficultNode != null)
                {
                    currentWorld.skillsRewarded--;
                    if (currentWorld.skillsRewarded > 0)
                    {
                        // Recomputed with one fewer reward; at zero the old chance is kept, but
                        // the outer skillsRewarded check stops any further skill rolls.
                        ChooseSkillPercentage(false);
                    }
                }
                else
                {
                    skillPercentage += skillPercentageInc;
                }

            }
            else
            {
                // A miss raises the chance for the next room by skillPercentageInc, then the next
                // nodes draw from the non-skill rewards.
                skillPercentage += skillPercentageInc;
                
                List<RewardItemType> rewardTypes = new List<RewardItemType>();
                rewardTypes.Add(RewardItemType.Health);
                rewardTypes.Add(RewardItemType.Cells);
                rewardTypes.Add(RewardItemType.Dna);
                rewardTypes.Add(RewardItemType.Virus);
                rewardTypes.Add(RewardItemType.StatSkill);

                for (int i = 0; i < availableNodes.Count; i++)
                {
                    var reward = availableNodes[i].SetNodeReward(rewardTypes);
                    rewardTypes.Remove(reward);
                }
            }
        }

        private void OnTreeMapNodeSelected(OnTreeMapNodeSelected eventData)
        {
            // Dims every line of the node being left, then relights the one at the selected
            // child's index; lines and connected nodes are matched by position.
            List<TreeMapNode> connectedNodes = eventData.OldNode.GetConnectedNodes();

            for (int i = 0; i < connectedNodes.Count; i++)
            {
                connectedNodes[i].GetAvailableFeedback().StopFeedbacks();
                connectedNodes[i].ShowReward(false);
            }

            if(eventData.OldNode.GetLines().Count > 0)
            {
                var lines = eventData.OldNode.GetLines();

                for (int i = 0; i < lines.Count; i++)
                {
                    lines[i].startColor = new Color32(255, 255, 255, 30);
                    lines[i].endColor = new Color32(255, 255, 255, 30);
                }
            }

            for (int i = 0; i < eventData.OldNode.GetConnectedNodes().Count; i++)
            {
                if(eventData.OldNode.GetConnectedNodes()[i] == eventData.NodeSelected)
                {
                    eventData.OldNode.GetLines()[i].startColor = completedColor;
                    eventData.OldNode.GetLines()[i].endColor = completedColor;
                }
            }
        }

        private void OnTreeMapActivated(OnTreeMapActivated eventData)
        {
            UpdateTreeMapUI();
        }

        private void OnRunCompleted(OnRunCompleted eventData)
        {
            // Drops bus subscriptions once the run ends; OnDestroy removes them again later.
            eventBus.Unsubscribe<OnRoomFinished>(OnRoomFinished);
            eventBus.Unsubscribe<OnTreeMapNodeSelected>(OnTreeMapNodeSelected);
            eventBus.Unsubscribe<OnTreeMapActivated>(OnTreeMapActivated);
            eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
            eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
            eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Unsubscribe<OnWorldUnloaded>(OnWorldUnloaded);
        }

        private void GoEverywhereSetup()
        {
            // Called by name from SelectNode to reopen the dev-key bypass.
            waitToSelectNode = false;
        }

        #endregion
    }
}
