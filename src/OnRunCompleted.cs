/*
 * Reports the end of a run: player, killing damage source, death flag and timer.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnRunCompleted : Dorradex.Managers.Event
{
    public bool PlayerIsDead;
    public PlayerBehaviour Player;
    public DamageSource DamageSource;
    public Vector3 RunTimer;
    public GameStage gameStage;

    public OnRunCompleted(PlayerBehaviour player, DamageSource damageSource, bool playerDied, Vector3 runTimer)
    {
        Player = player;
        DamageSource = damageSource;
        PlayerIsDead = playerDied;
        RunTimer = runTimer;
        // The game stage is read when the event is built, not when a handler reads it.
        gameStage = AppController.Instance.GetProgressionManager().GetGameStage();
    }

    /// <summary>
    /// Treats x, y and z as hours, minutes and seconds, each truncated to int: (1, 2, 3) gives 3600
    /// + 120 + 3 = 3723.
    /// </summary>
    public int GetTimeInSeconds()
    {
        return 0 + (int)RunTimer.x * 3600 + (int)RunTimer.y * 60 + (int)RunTimer.z;
    }
}
