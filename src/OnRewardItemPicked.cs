/*
 * Signals that a reward item was picked, carrying the item's type.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnRewardItemPicked : Dorradex.Managers.Event
{
    public RewardItemType ItemType;

    public OnRewardItemPicked(RewardItemType itemType)
    {
        ItemType = itemType;
    }
}
