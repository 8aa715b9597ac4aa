/// <summary>
/// Build flavour; any value other than None marks the session as an experiment.
/// </summary>
public enum GameType
{
    None
}
