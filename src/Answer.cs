using System;

/// <summary>
/// One answer of a dialog element: the block it leads to (-1 ends the dialog) and the quest item it needs.
/// </summary>
[Serializable]
public class Answer
{
    public int nextBlockID;
    public QuestItemType itemRequired;
    public bool removeItem;
    public string answerKey;
}
