/*
 * Announces that a boss battle began, naming the boss enemy type.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnBossBattleStarted : Dorradex.Managers.Event
{
    public EnemyType Boss;

    public OnBossBattleStarted(EnemyType boss)
    {
        Boss = boss;
    }
}
