/*
 * Runs the DNA upgrade screen. It holds several upgrade trees, shows one at a time, opens a pop-up
 * for the node the player points at, and buys that node once the buy input has been held for a set
 * time. EnableScreen initializes every tree and reveals the first one in use. SelectTree switches
 * trees and restarts the level-by-level reveal, which the nodes run themselves. Pointer holds
 * reach StartBuying and StopBuying through the nodes; a controller's Submit action is attached
 * only while the menu is open and the Menu input map is active. FixedUpdate advances the hold
 * timer and, when not buying, lets the player drag the tree content.
 */
using Dorradex.Managers;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class DnaUnlocksMenu : UIScreen
{
    [Header("GENERAL")]
    [SerializeField] private GameObject firstElement;
    /// <summary>
    /// True between EnableScreen and DisableScreen. Input-map events only attach or detach the
    /// Submit handlers while it is true.
    /// </summary>
    private bool enabledMenu = false;

    [Header("CURRENCIES")]
    [SerializeField] private TextMeshProUGUI genericDNA;

    [Header("TREES")]
    [SerializeField] private List<EnhancementTree> nodeTrees;
    /// <summary>
    /// A copy of the selected tree struct. Its lists and object references are shared with the
    /// matching entry in nodeTrees.
    /// </summary>
    private EnhancementTree currentTree;
    [Serializable]
    private struct EnhancementTree
    {
        public bool inUse;
        public GameObject treeButton;
        public CanvasGroup canvasGroup;
        public List<DnaUnlockNode> initialNodes;
        [HideInInspector] public List<DnaUnlockNode> treeNodes;

        /// <summary>
        /// Trees not in use only hide their tab button; their nodes are never initialized.
        /// </summary>
        public void InitilizeTree()
        {
            if (inUse)
            {
                // Collects every node under the tree's canvas group, loads its data, and hides it
                // until the reveal cascade reaches it.
                foreach (DnaUnlockNode child in canvasGroup.GetComponentsInChildren<DnaUnlockNode>())
                {
                    treeNodes.Add(child);
                    child.InitializeNode();
                    child.Disable();
                }
            }
            else
            {
                treeButton.SetActive(false);
            }            
        }

        /// <summary>
        /// Starting nodes are enabled as reachable, which begins the cascade down to their next
        /// nodes.
        /// </summary>
        public void EnableInitialNodes()
        {
            foreach (DnaUnlockNode child in initialNodes)
            {
                child.Enable(true);
            }
        }

        public void DisableNodes()
        {
            foreach (DnaUnlockNode child in treeNodes)
            {
                child.Disable();
            }
        }

        public List<DnaUnlockNode> GetTreeNodesList()
        {
            return treeNodes;
        }
    }

    [Header("NODES")]
    [SerializeField] private GameObject nodesParent;
    [SerializeField] private DnaUnlockNode firstNode;
    /// <summary>
    /// The nodes read this through GetNextNodeTime; it is the delay between tree levels.
    /// </summary>
    [SerializeField] private float nodeFadingTime;
    [SerializeField] private float nextNodeTime;
    private DnaUnlockNode selectedNode;

    [Header("POP UP")]
    [SerializeField] private RectTransform popUpTransform;
    [SerializeField] private CanvasGroup popUpCanvasGroup;
    [SerializeField] private GameObject buyButton;
    [SerializeField] private Image popUpProgressBar;
    [SerializeField] private Image popUpUnlockTypeImage;
    [SerializeField] private Localization.LocalizeTM popUpTitle;
    [SerializeField] private Localization.LocalizeTM popUpDescription;
    [SerializeField] private TextMeshProUGUI popUpGenericCost;
    /// <summary>
    /// Seconds the buy input must be held before the purchase happens.
    /// </summary>
    [SerializeField] private float timeToBuyUnlock;
    private float buyingTimer;
    private bool buying = false;

    [Header("DRAG")]
    [SerializeField] private RectTransform rt;
    [SerializeField] private RectTransform canvasRt;
    [SerializeField] private Canvas canvas;
    [SerializeField] private Vector2 dragOffset;
    private Vector2 centerPosition;
    private Vector2 mouseCanvasPos;
    private bool canMove = false;

    [Header("UI")]
    [SerializeField] private DnaUnlockTypeUI dnaUnlockTypeUI;
    [Serializable]
    private struct DnaUnlockTypeUI
    {
        public Sprite mutation;
        public Sprite alteration;
        public Sprite enhancement;
    }

    protected override void Awake()
    {
        base.Awake();

        AppController.Instance.GetEventManager().Subscribe<OnInputMapSwitched>(OnInputMapSwitched);
    }

    private void FixedUpdate()
    {
        // Buying and dragging run only while the screen is fully shown.
        if (GetCanvasGroup().alpha == 1)
        {
            if (buying)
            {
                // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the timer grows by
                // one fixed step per call.
                buyingTimer += Time.deltaTime;
                // The fill is the held fraction. With timeToBuyUnlock at 2 and 1 second held, the
                // bar is half full.
                popUpProgressBar.fillAmount = (1 / timeToBuyUnlock) * buyingTimer;

                if (buyingTimer >= timeToBuyUnlock)
                {
                    // BuyUpgrade ends in StopBuying, which resets the timer, so the purchase fires
                    // once per hold.
                    BuyUpgrade();
                }
            }
            else if(canMove)
            {
                mouseCanvasPos = PositionConverter.ScreenToCanvasPosition(canvas, Input.mousePosition);
                // Moves 7.5% of the way toward the pointer each fixed step, which smooths the
                // drag. Subtracting dragOffset keeps the grabbed point under the pointer.
                Vector2 mouseOffsettedCanvasPos = Vector2.Lerp(rt.anchoredPosition, mouseCanvasPos - dragOffset, 0.075f);

                // Each axis is updated only while the new position stays within half the canvas
                // size around the centre. For a width of 1920, x must lie strictly between -960
                // and 960; otherwise x stays where it was.
                if (mouseOffsettedCanvasPos.x > canvasRt.sizeDelta.x / -2 && mouseOffsettedCanvasPos.x < canvasRt.sizeDelta.x / 2)
                {
                    rt.anchoredPosition = new Vector3(mouseOffsettedCanvasPos.x, rt.anchoredPosition.y);
                }
                if (mouseOffsettedCanvasPos.y > canvasRt.sizeDelta.y / -2 && mouseOffsettedCanvasPos.y < canvasRt.sizeDelta.y / 2)
                {
                    rt.anchoredPosition = new Vector3(rt.anchoredPosition.x, mouseOffsettedCanvasPos.y);
                }
            }
        } 
    }

    private void OnDestroy()
    {
        // Removing a handler that was never added has no effect, so this runs unconditionally.
        AppController.Instance.GetInputManager().GetInputMap("Menu").FindAction("Submit").started -= StartBuyingController;
        AppController.Instance.GetInputManager().GetInputMap("Menu").FindAction("Submit").canceled -= StopBuyingController;

        AppController.Instance.GetEventManager().Unsubscribe<OnInputMapSwitched>(OnInputMapSwitched);
    }

    #region - IN/OUT-

    public override void EnableScreen(float duration = .3f)
    {
        base.EnableScreen(duration);

        enabledMenu = true;
        UpdateCurrencies();

        // Every tree is initialized each time the screen opens, before any tree is shown.
        foreach(EnhancementTree tree in nodeTrees)
        {
            tree.InitilizeTree();
        }

        // The first tree marked in use becomes current and fades in at once with its starting
        // nodes. If none is in use, currentTree keeps its default value.
        for (int i = 0; i < nodeTrees.Count; i++)
        {
            if (nodeTrees[i].inUse)
            {
                currentTree = nodeTrees[i];
                AppController.Instance.FadeScreen(currentTree.canvasGroup, 1, 0, 0, true);
                currentTree.EnableInitialNodes();

                break;
            }
        }     

        SelectFirstElement();
    }

    public override void DisableScreen(float duration = .3f)
    {
        base.DisableScreen(duration);

        enabledMenu = false;

        // Detaching Submit here stops a controller press from starting a purchase while the screen
        // is closed.
        AppController.Instance.GetInputManager().GetInputMap("Menu").FindAction("Submit").started -= StartBuyingController;
        AppController.Instance.GetInputManager().GetInputMap("Menu").FindAction("Submit").canceled -= StopBuyingController;

        AppController.Instance.FadeScreen(currentTree.canvasGroup, 0, 0, 0, true);
    }

    public void SelectTree(int id)
    {
        // Fades the old tree out before currentTree is replaced, so only one tree is visible.
        AppController.Instance.FadeScreen(currentTree.canvasGroup, 0, 0, 0, true);
        currentTree = nodeTrees[id];
        // Disabling first stops pending cascades and hides all nodes, so the reveal restarts from
        // the starting nodes.
        currentTree.DisableNodes();
        currentTree.EnableInitialNodes();
        AppController.Instance.FadeScreen(currentTree.canvasGroup, 1, 0, 0, true);
    }

    #endregion

    #region - CURRENCIES -

    public void UpdateCurrencies()
    {
        int totalDNA = AppController.Instance.GetProgressionManager().GetTotalDNA();
        genericDNA.text = IStringExtension.MergeStrings("00000", totalDNA.ToString(), "FFFFFF");
    }

    #endregion

    #region - NODES -

    private void InitializeNodes(Transform root)
    {
        // Loads and hides every node under nodesParent, then starts the reveal from firstNode.
        DnaUnlockNode[] actualNodes = nodesParent.GetComponentsInChildren<DnaUnlockNode>();
        
        foreach(DnaUnlockNode nodes in actualNodes)
        {
            nodes.InitializeNode();
            nodes.Disable();
        }

        firstNode.Enable(true);
    }

    public DnaUnlockNode GetSelectedNode()
    {
        return selectedNode;
    }

    public void SetSelectedNode(DnaUnlockNode newNode)
    {
        selectedNode = newNode;
    }

    public float GetNodeFadingTime()
    {
        return nodeFadingTime;
    }

    public float GetNextNodeTime()
    {
        return nextNodeTime;
    }

    #endregion

    #region - POP UP -

    public void EnablePopUp(DnaUnlockNode newNode)
    {
        // Places the pop-up 300 units right of and 280 units above the node's position.
        popUpTransform.position = newNode.GetPosition() + new Vector2(300, 280);

        AppController.Instance.FadeScreen(popUpCanvasGroup, 1, 0.1f, 0f, true);
        selectedNode = newNode;
        popUpUnlockTypeImage.sprite = newNode.GetIcon();
        popUpTitle.SetLocalizationKey(newNode.GetNameKey());
        popUpDescription.SetLocalizationKey(newNode.GetDescriptionKey());
        popUpDescription.ReplaceText("<0>", newNode.GetValue().ToString());
        popUpGenericCost.text = newNode.GetDNACost().ToString();
        // Nodes with no cost, including ones whose library entry is missing, hide the cost row.
        if (newNode.GetDNACost() > 0)
        {
            popUpGenericCost.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            popUpGenericCost.transform.parent.gameObject.SetActive(false);
        }

        // The buy button shows only for a node that is reachable and not yet bought.
        buyButton.SetActive(selectedNode.IsAvailableForUnlock() && !selectedNode.IsUnlocked());
    }

    public void DisablePopUp()
    {
        AppController.Instance.FadeScreen(popUpCanvasGroup, 0, 0.1f, 0f, true);
        // With the selection cleared, StartBuying and BuyUpgrade do nothing until another node is
        // pointed at.
        selectedNode = null;
    }

    /// <summary>
    /// Does nothing without a selected node; the DNA check here does not test availability, which
    /// BuyUpgrade on the node checks.
    /// </summary>
    public void StartBuying()
    {
        if (selectedNode && selectedNode.CanBeBought() && !selectedNode.IsUnlocked())
        {
            buying = true;
        }
    }

    public void StopBuying()
    {
        buying = false;
        // Resets both the timer and the bar so the next hold starts from zero.
        buyingTimer = 0;
        popUpProgressBar.fillAmount = 0;
    }

    /// <summary>
    /// Attached to Submit's started phase, so pressing the button starts the hold.
    /// </summary>
    private void StartBuyingController(InputAction.CallbackContext obj)
    {
        StartBuying();

    }

    /// <summary>
    /// Attached to Submit's canceled phase, so releasing early abandons the hold.
    /// </summary>
    private void StopBuyingController(InputAction.CallbackContext obj)
    {
        StopBuying();
    }

    private void CloseMenuController(InputAction.CallbackContext obj)
    {
    }

    private void BuyUpgrade()
    {
        if (selectedNode)
        {
            // On success the button is hidden, since the node can no longer be bought.
            if (selectedNode.BuyUpgrade())
            {
                buyButton.SetActive(false);
            }

            // The hold is reset whether or not the purchase went through, so a failed attempt is
            // not retried every fixed step.
            StopBuying();
        }
    }

    #endregion

    #region - DRAG -

    public void OnStartDrag()
    {
        mouseCanvasPos = PositionConverter.ScreenToCanvasPosition(canvas, Input.mousePosition);
        // Stores where on the content the pointer grabbed, so the content does not jump to centre
        // itself on the pointer.
        dragOffset = mouseCanvasPos - rt.anchoredPosition;
        canMove = true;
    }

    public void OnFinishDrag()
    {
        canMove = false;
    }

    #endregion

    public void SetBuying(bool newState)
    {
        buying = newState;
    }

    public void SelectFirstElement()
    {
        // Only controller users get a starting selection.
        if (input.UsingController() && gameObject.activeSelf)
        {
            input.GetEventSystem().SetSelectedGameObject(firstElement);
           
        }
    }

    #region - INPUTS -

    private void OnInputMapSwitched(OnInputMapSwitched eventData)
    {
        // Handler changes are ignored while the menu is closed.
        if (enabledMenu)
        {
            if (eventData.NewInputMap == "Menu")
            {
                // Subscribed only when the Menu map becomes active; a switch to any other map
                // detaches the handlers.
                AppController.Instance.GetInputManager().GetInputMap("Menu").FindAction("Submit").started += StartBuyingController;
                AppController.Instance.GetInputManager().GetInputMap("Menu").FindAction("Submit").canceled += StopBuyingController;
            }
            else
            {
                AppController.Instance.GetInputManager().GetInputMap("Menu").FindAction("Submit").started -= StartBuyingController;
                AppController.Instance.GetInputManager().GetInputMap("Menu").FindAction("Submit").canceled -= StopBuyingController;
            }
        }
    }
    #endregion
}
