/*
 * Signals a bought reward item, carrying the shop it came from.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnRewardItemBought : Dorradex.Managers.Event
{
    public Shop ShopUsed;

    public OnRewardItemBought(Shop shop)
    {
        ShopUsed = shop;
    }
}
