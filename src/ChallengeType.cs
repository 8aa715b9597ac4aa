/// <summary>
/// Kind of challenge room; COMBAT must stay 0.
/// </summary>
public enum ChallengeType
{
    COMBAT,
    INSTA_KILL,
    INSTA_FAIL
}
