/*
 * Counts projectile hits on the player while the player holds the Egg. When the count reaches
 * maxDamage, it publishes a BrokenEgg pick, unlocks an insight and shows the new item's pop-up. It
 * then removes the Egg and destroys itself.
 */
using Dorradex.Managers;
using UnityEngine;

public class EggTrial : MonoBehaviour
{
    [SerializeField] private int maxDamage;
    private int damageCounter = 0;

    private void Awake()
    {
        AppController.Instance.GetEventManager().Subscribe<OnPlayerHit>(OnPlayerHit);
    }

    private void OnDestroy()
    {
        AppController.Instance.GetEventManager().Unsubscribe<OnPlayerHit>(OnPlayerHit);
    }

    private void OnPlayerHit(OnPlayerHit eventData)
    {
        if (AppController.Instance.GetProgressionManager().PlayerHasItem(QuestItemType.Egg) &&
            eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            // Hits taken without the Egg, or from non-projectile sources, are not counted.
            damageCounter++;

            // The check uses >=, so with maxDamage 3 the third counted hit completes the trial,
            // and a maxDamage of 0 or 1 completes it on the first.
            if (damageCounter >= maxDamage)
            {
                AppController.Instance.GetEventManager().Publish(new OnQuestItemPicked(QuestItemType.BrokenEgg));

                AppController.Instance.GetProgressionManager().UnlockInsight(2, 2);

                var newItem = AppController.Instance.GetProgressionManager().GetItemInfo(QuestItemType.BrokenEgg);
                RunManager.Instance.GetUIManager().GetPopUpsUI().ChangeItemPopUp(newItem.icon, newItem.itemNameKey, false);

                AppController.Instance.GetProgressionManager().RemoveItem(QuestItemType.Egg);

                // Destroying the object ends the trial, and OnDestroy removes the subscription so
                // it cannot complete twice.
                Destroy(gameObject);
            }
        }
    }
}
