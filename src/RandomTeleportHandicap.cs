/*
 * Challenge handicap that, while waves run, moves a random active enemy to another floor point
 * every teleportTime seconds. It plays a teleport effect from the particle manager at both the
 * departure and the arrival spot. The three values come from challengeData[id].variables in order:
 * interval, teleport range and the minimum distance kept from the player. Wave start arms and
 * resets the countdown; wave end stops it.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class RandomTeleportHandicap : RoomHandicap
{
    [SerializeField] private GameObject teleportPS;
    private float teleportTime;
    private float teleportDistance;
    private float distanceFromPlayer;

    private int teleportPSId;
    private float timer;
    private bool activated = false;

    protected override void Awake()
    {
        base.Awake();

        teleportTime = challengeData[id].variables[0];
        teleportDistance = challengeData[id].variables[1];
        distanceFromPlayer = challengeData[id].variables[2];

        // Registers six teleport effects under the enemy root, and only the returned id is kept
        // for later lookups.
        teleportPSId = RunManager.Instance.GetParticleManager().AddParticleSystem(teleportPS, 6, true, WorldManager.Instance.GetEnemyRoot());

        eventBus.Subscribe<OnWavesStarted>(OnWavesStarted);
        eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);
    }

    private void FixedUpdate()
    {
        if (activated)
        {
            timer -= Time.deltaTime;
            if (timer < 0)
            {
                TeleportRandomEnemy();
                // The countdown resets even when no enemy was found, so an empty wave waits a full
                // interval before trying again.
                timer = teleportTime;
            }
        }
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnWavesStarted>(OnWavesStarted);
        eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
    }

    private void TeleportRandomEnemy()
    {
        ParticleManager partMan = RunManager.Instance.GetParticleManager();
        List<EnemyBehaviour> enemyList = WorldManager.Instance.GetWaveManager().GetActiveEnemies();
        if (enemyList == null || enemyList.Count == 0) return;

        EnemyBehaviour teleportedEnemy = enemyList[Random.Range(0, enemyList.Count)];

        ParticleSystem teleportPS = partMan.GetParticleSystem(teleportPSId);
        teleportPS.gameObject.transform.position = teleportedEnemy.GetPosition();
        teleportPS.Play();

        Vector3 pos = default(Vector3);
        // Up to 20 samples look for a point farther than distanceFromPlayer from the player. If
        // none qualifies, the last sampled point is used anyway.
        for (int i = 0; i < 20; i++)
        {
            pos = WorldManager.Instance.GetFloorPoint(teleportedEnemy.GetPosition(), teleportDistance, true, true);
            if (Vector3.Distance(RunManager.Instance.GetActivePlayer().GetPosition(), pos) > distanceFromPlayer)
            {
                break;
            }
        }
        teleportedEnemy.SetPosition(pos);

        teleportPS = partMan.GetParticleSystem(teleportPSId);
        teleportPS.gameObject.transform.position = teleportedEnemy.GetPosition();
        teleportPS.Play();
    }

    private void OnWavesStarted(OnWavesStarted eventData)
    {
        activated = true;
        timer = teleportTime;
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        activated = false;
    }
}
