/*
 * A pickup that, when used, publishes a quest-item-picked event, may unlock an insight and then
 * deactivates itself.
 */
using Dorradex.Managers;
using UnityEngine;

public class QuestItem : InteractiveObject
{
    [Header("ITEM")]
    [SerializeField] private QuestItemType item;

    [Tooltip("Values of the insight. Leave in -1 if no insight")]
    [SerializeField] protected Vector2 insight = new Vector2(-1, -1);

    protected override void Interact()
    {
        base.Interact();
        AppController.Instance.GetEventManager().Publish(new OnQuestItemPicked(item));

        // Only x is checked, so (-1, 5) unlocks nothing; both values are truncated to int.
        if (insight.x != -1)
        {
            AppController.Instance.GetProgressionManager().UnlockInsight((int)insight.x, (int)insight.y);
        }

        gameObject.SetActive(false);
    }

}
