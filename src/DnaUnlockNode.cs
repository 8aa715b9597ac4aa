/*
 * Represents one purchasable upgrade in a DNA unlock tree. InitializeNode loads the node's name
 * key, description key, value and DNA cost from the unlocks library by id, and marks the node
 * unlocked if it was bought before. Enable reveals the node and, after the menu's delay, enables
 * each following node with this node's unlocked state. As a result the tree appears level by
 * level, and a node becomes buyable only once the node before it is unlocked. BuyUpgrade spends
 * DNA, records the upgrade and re-runs that reveal. The menu drives the pop-up and the hold-to-buy
 * flow.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class DnaUnlockNode : MonoBehaviour
{
    private DnaUnlocksMenu dnaUnlocks;

    /// <summary>
    /// Children in the tree. Each one is enabled with this node's unlocked flag as its
    /// availability.
    /// </summary>
    [SerializeField] private List<DnaUnlockNode> nextNodes;

    [Header("UPGRADE")]
    [SerializeField] private int id;
    private string nameKey;
    private string descriptionKey;
    private float value;
    private int dnaCost;

    [Header("ASSETS")]
    [SerializeField] private Image innerFrame;
    [SerializeField] private Image outerFrame;
    [SerializeField] private Image icon;
    [SerializeField] private Image unlockedBackground;
    [SerializeField] private Button button;
    private RectTransform rectTransform;
    private CanvasGroup canvasGroup;

    /// <summary>
    /// Its starting value comes from the inspector. CheckIfBoughtAlready only ever sets it to true.
    /// </summary>
    [SerializeField] private bool unlocked;
    private bool availableForUnlock = false;

    private void Awake()
    {
        rectTransform = gameObject.GetComponent<RectTransform>();
        canvasGroup = gameObject.GetComponent<CanvasGroup>();
    }

    public void InitializeNode()
    {
        dnaUnlocks = HubUIManager.Instance.GetDnaUnlocksMenu();

        List<UnlockData> unlockedUpgrades = AppController.Instance.GetStatsManager().GetUnlocksLibrary().dnaUnlocks;
        // An id past the end of the list leaves the keys null and the value and cost at 0.
        if (unlockedUpgrades.Count > id)
        {
            nameKey = unlockedUpgrades[id].keyName;
            descriptionKey = unlockedUpgrades[id].keyDesc;
            value = unlockedUpgrades[id].unlock;
            // Only the first entry of the dna array is used as the cost.
            dnaCost = unlockedUpgrades[id].dna[0];
        }

        CheckIfBoughtAlready();
    }

    public void Enable(bool previousUnlocked)
    {
        // Availability is rewritten only for nodes not yet bought, so a bought node keeps
        // availableForUnlock false.
        if (!unlocked)
        {
            availableForUnlock = previousUnlocked;
        }

        gameObject.SetActive(true);
        StartCoroutine(EnableCoroutine(previousUnlocked));
    }

    private IEnumerator EnableCoroutine(bool previousUnlocked)
    {
        // Nodes that are bought or reachable show at full alpha. The rest stay dimmed at 0.3.
        if (unlocked || previousUnlocked)
        {
            canvasGroup.alpha = 1;
        }
        else
        {
            canvasGroup.alpha = .3f;
        }

        if (nextNodes.Count > 0)
        {           
            // The delay comes from the menu, so each tree level appears one step after its parent.
            yield return new WaitForSeconds(dnaUnlocks.GetNextNodeTime());

            for (int i = 0; i < nextNodes.Count; i++)
            {
                // Passing this node's own unlocked flag, not previousUnlocked, means children of
                // an unbought node show dimmed and cannot be bought.
                nextNodes[i].Enable(unlocked);
            }
        }
    }

    public void Disable()
    {
        // Stopping coroutines cancels a pending cascade, so a disabled branch is not re-enabled by
        // an earlier Enable call.
        StopAllCoroutines();
        gameObject.SetActive(false);
    }

    private void DisableButton()
    {
        button.interactable = false;
    }

    public bool BuyUpgrade()
    {
        // The checks short-circuit in order, so UseDNA, which spends the cost, is reached only for
        // a node that is still locked and available.
        if (!unlocked && availableForUnlock && AppController.Instance.GetProgressionManager().UseDNA(dnaCost))
        {
            AppController.Instance.GetProgressionManager().GetUnlocks().AddUpgradeToUnlocked(id, true);
            SetUnlocked(true);
            // Re-enabling with true restarts the cascade. Since this node is now unlocked, its
            // next nodes become available.
            Enable(true);
            dnaUnlocks.UpdateCurrencies();
            return true;
        }
        else
        {
            return false;
        }        
    }

    private void CheckIfBoughtAlready()
    {
        if (AppController.Instance.GetProgressionManager().GetUnlocks().IsUpgradeUnlocked(id))
        {
            SetUnlocked(true);
            availableForUnlock = false;
        }
    }

    public void ShowUnlockPopUp()
    {
        dnaUnlocks.EnablePopUp(this);
    }

    public void HideUnlockPopUp()
    {
        dnaUnlocks.DisablePopUp();
    }

    public void StartBuying()
    {
        if (!unlocked)
        {
            dnaUnlocks.StartBuying();
        }
    }

    public void StopBuying()
    {
        if (!unlocked)
        {
            dnaUnlocks.StopBuying();
        }
    } 

    #region - GETTERS AND SETTERS -

    public float GetValue()
    {
        return value;
    }

    public int GetId()
    {
        return id;
    }

    public Sprite GetIcon()
    {
        return icon.sprite;
    }

    public bool IsUnlocked()
    {
        return unlocked;
    }

    public bool IsAvailableForUnlock()
    {
        return availableForUnlock;
    }

    public void SetUnlocked(bool newState)
    {
        // Alpha is forced to 1 whatever newState is.
        canvasGroup.alpha = 1;
        unlocked = newState;
        unlockedBackground.enabled = newState;
        // Bought nodes get a dark tinted icon. Otherwise the icon is white.
        icon.color = newState ? new Color(.01f, .25f, .2f) : Color.white;
    }

    public Vector2 GetPosition()
    {
        return rectTransform.position;
    }

    public string GetNameKey()
    {
        return nameKey;
    }

    public string GetDescriptionKey()
    {
        return descriptionKey;
    }

    public int GetDNACost()
    {
        return dnaCost;
    }

    public bool CanBeBought()
    {
        // Compares total DNA with the cost only. Availability and unlock state are checked by the
        // callers.
        return AppController.Instance.GetProgressionManager().GetTotalDNA() >= dnaCost;
    }

    #endregion
}
