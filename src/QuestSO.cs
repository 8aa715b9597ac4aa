/*
 * Data asset holding a quest's id, title, description and icon.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewQuest", menuName = "Deflector/Quest", order = 2)]
public class QuestSO : ScriptableObject
{
    public int id;
    public string title;
    public string description;
    public Sprite icon;
}
