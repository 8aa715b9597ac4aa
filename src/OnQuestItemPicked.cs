/*
 * Signals that a quest item was picked, carrying its type.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnQuestItemPicked : Dorradex.Managers.Event
{
    public QuestItemType Item;

    public OnQuestItemPicked(QuestItemType item)
    {
        Item = item;
    }
}
