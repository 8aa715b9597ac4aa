/*
 * Data asset linking a quest item type to its name key and icon.
 */
using Dorradex.Managers;
using UnityEngine;

[CreateAssetMenu(fileName = "NewItem", menuName = "Deflector/Item", order = 2)]
public class ItemSO : ScriptableObject
{
    public QuestItemType item;
    public string itemNameKey;
    public Sprite icon;
}
