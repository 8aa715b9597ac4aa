using Dorradex.Managers;
using TMPro;
using UnityEngine;

/// <summary>
/// Shop stand: shows one reward orb with a price in cells; buying it spends the cells and hands
/// the orb's reward to the player.
/// </summary>
public class Shop : InteractiveObject
{
    [Header("SHOP")]
    [SerializeField] private Transform itemRoot;
    [SerializeField] private TextMeshPro priceTag;
    [SerializeField] private Color priceColor = Color.white;
    [SerializeField] private Color discountColor = Color.green;

    private RewardItemType itemType = RewardItemType.NoItem;
    private GameObject item;
    private int price;
    private bool bought;

    /// <summary>
    /// Puts a new item on display; the price is set beforehand through ChangePrice.
    /// </summary>
    public void InitShop(RewardItemType newItemType)
    {
        DeleteItem();
        itemType = newItemType;
        bought = false;
        item = RunManager.Instance.CreateReward(itemType, itemRoot);
        // The orb on display cannot be picked up by walking into it; only buying hands it over.
        foreach (Collider itemCollider in item.GetComponentsInChildren<Collider>())
        {
            itemCollider.enabled = false;
        }
        priceTag.gameObject.SetActive(true);
        EnableInteraction();
    }

    public void ChangePrice(int newPrice, bool discounted)
    {
        price = Mathf.Max(0, newPrice);
        priceTag.text = price.ToString();
        priceTag.color = discounted ? discountColor : priceColor;
    }

    /// <summary>
    /// Takes a percentage off the current price, rounding the price down.
    /// </summary>
    public void DiscountPrice(int discount)
    {
        ChangePrice(price * (100 - discount) / 100, true);
    }

    public void DeleteItem()
    {
        if (item != null)
        {
            Destroy(item);
        }
        item = null;
        itemType = RewardItemType.NoItem;
        priceTag.gameObject.SetActive(false);
        DisableInteraction();
    }

    public bool IsItemBought()
    {
        return bought;
    }

    public RewardItemType GetItemType()
    {
        return itemType;
    }

    /// <summary>
    /// Without enough cells nothing happens and the stand stays usable.
    /// </summary>
    protected override void Interact()
    {
        if (bought || item == null)
        {
            return;
        }
        if (!AppController.Instance.GetProgressionManager().SpendCells(price))
        {
            return;
        }

        base.Interact();
        bought = true;
        priceTag.gameObject.SetActive(false);
        eventBus.Publish(new OnRewardItemBought(this));

        // The orb grants its reward, announces the pick and destroys itself.
        GameObject sold = item;
        item = null;
        RewardOrb orb = sold.GetComponent<RewardOrb>();
        if (orb != null)
        {
            orb.PickOrb();
        }
        else
        {
            Destroy(sold);
        }
    }
}
