/*
 * Announces an acquired insight, carrying both its quest id and insight id.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnInsightAcquired : Dorradex.Managers.Event
{
    public int QuestId;
    public int InsightId;

    public OnInsightAcquired(int questId, int insightId)
    {
        InsightId = insightId;
        QuestId = questId;
    }
}
