/// <summary>
/// Quest item the player can carry.
/// </summary>
public enum QuestItemType
{
    None,
    Egg,
    BrokenEgg,
    Fisherman,
    PieceOfMeat,
    Shell,
    Battery
}
