/// <summary>
/// Screen of the hub menu; the value indexes the hub's screen list, the first one opens by default.
/// </summary>
public enum HubScreen
{
    MainMenu,
    Character,
    Unlocks,
    Challenges
}
