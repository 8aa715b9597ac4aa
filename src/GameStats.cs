using System;

/// <summary>
/// Counters of play: the save keeps the sums of all runs, and the progression manager keeps one
/// of these for the run in course.
/// </summary>
[Serializable]
public class GameStats
{
    public int runsCompleted;
    public int timesDead;
    public int enemiesKilled;
    public int bossesKilled;
    public int mutationsAcquired;
    public int roomsCleared;
}
