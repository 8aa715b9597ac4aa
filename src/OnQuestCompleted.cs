/*
 * Signals a completed quest, identified by its integer quest id.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnQuestCompleted : Dorradex.Managers.Event
{
    public int QuestId;

    public OnQuestCompleted(int questId)
    {
        QuestId = questId;
    }
}
