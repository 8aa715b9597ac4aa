/*
 * Roots each enemy hit by the player's main weapon for currDuration, once per enemy until the
 * waves finish. rootedEnemies records who has already been rooted and is cleared when
 * OnWavesFinished fires.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill13 : Skill
{
    private float initDuration;
    private float durationInc;
    private float currDuration;
    private List<EnemyBehaviour> rootedEnemies;

    private void Start()
    {
        initDuration = skillData.variables[0];
        durationInc = skillData.variables[1];
        rootedEnemies = new List<EnemyBehaviour>();
        eventManager.Subscribe<OnWavesFinished>(OnWavesFinished);
        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        // Clearing the list lets enemies be rooted again in the next set of waves.
        rootedEnemies.Clear();
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // Only hits whose damage source id matches the main weapon id count. Later hits on an
        // enemy already in the list are ignored.
        if (eventData.DamageSource.GetId() == player.GetMainWeaponId() && !rootedEnemies.Contains(eventData.Enemy))
        {
            eventData.Enemy.GetAlteredStates().ApplyRoot(currDuration);
            rootedEnemies.Add(eventData.Enemy);
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // With initDuration 1, durationInc 0.5 and three pieces: 1 + 2 * 0.5 = 2.
        currDuration = initDuration + (GetPieces().Count - 1) * durationInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnWavesFinished>(OnWavesFinished);
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
}
