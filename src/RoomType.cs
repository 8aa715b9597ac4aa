/// <summary>
/// Kind of room a tree map node leads to; the int value matches RewardsData.roomType in the data.
/// </summary>
public enum RoomType
{
    NO_TYPE,
    COMBAT,
    ELITE_COMBAT,
    CHALLENGE,
    SHOP,
    QUEST,
    BOSS,
    NORMAL_COMBAT = COMBAT
}
