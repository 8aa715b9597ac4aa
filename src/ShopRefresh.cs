/*
 * Interactive object that refreshes the owner's shops when the player pays its price in cells. The
 * price comes from the unlocks at start, and the object hides itself unless that price is above
 * zero.
 */
using Dorradex.Managers;
using System;
using UnityEngine;
using TMPro;

[Serializable]
public class ShopRefresh : InteractiveObject
{
    private ProgressionManager progression;
    [SerializeField] private ShopController shopOwner;
    [SerializeField] private TextMeshPro priceTag;
    private int price;

    protected override void Start()
    {
        base.Start();

        progression = AppController.Instance.GetProgressionManager();
        ChangePrice(progression.GetUnlocks().GetShopRefreshPrice());

        gameObject.SetActive(progression.GetUnlocks().GetShopRefreshPrice() > 0);  
    }

    protected override void Interact()
    {
        EnableInteraction();

        // The shops refresh only when SpendCells reports success.
        if (AppController.Instance.GetProgressionManager().SpendCells(price))
        {
            shopOwner.RefreshShops();
        }
    }

    public void ChangePrice(int newPrice)
    {
        price = newPrice;
        priceTag.text = price.ToString();
    }
}
