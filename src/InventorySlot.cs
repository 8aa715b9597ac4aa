/*
 * Holds one quest item slot in an inventory layout. CreateItem fills the slot's image and title
 * and shows it, RemoveItem hides it and takes it out of the layout, and the getters expose its
 * parts.
 */
using UnityEngine;
using UnityEngine.UI;
using Dorradex.Managers;
using Localization;

public class InventorySlot : MonoBehaviour
{
    private QuestItemType item;

    [SerializeField] private Image image;
    [SerializeField] private LocalizeTM title;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private LayoutElement layoutElement;

    public QuestItemType GetItem()
    {
        return item;
    }

    public void SetId(QuestItemType newItem)
    {
        item = newItem;
    }

    public Image GetImage()
    {
        return image;
    }

    public LocalizeTM GetTitle()
    {
        return title;
    }

    public CanvasGroup GetCanvasGroup()
    {
        return canvasGroup;
    }

    public void CreateItem(QuestItemType itemType, string nameKey, Sprite itemImage)
    {
        item = itemType;
        canvasGroup.alpha = 1;
        layoutElement.ignoreLayout = false;
        image.sprite = itemImage;
        title.SetLocalizationKey(nameKey);
    }

    public void RemoveItem()
    {
        // Only visibility and layout change; the stored item type, image and title stay as they
        // were, so GetItem still returns the last item.
        canvasGroup.alpha = 0;
        layoutElement.ignoreLayout = true;
    }
}
