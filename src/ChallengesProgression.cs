using System;

/// <summary>
/// Saved counters of the challenges that build up over several runs.
/// </summary>
[Serializable]
public class ChallengesProgression
{
    public int livingEntrailsCompleted;
    public int toxicSeaCompleted;
    public int magneticFieldsCompleted;
    public int deflectedBoomerangKills;
    public int flyingSwordKills;
    public int deflectedShotgunKills;
    public int orbitKills;
}
