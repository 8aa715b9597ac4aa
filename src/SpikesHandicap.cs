/*
 * While waves run, every timeBetweenSpikes seconds this handicap marks a floor point near the
 * player with a particle effect scaled by spikeSize. After spikeDelay it raises a spike damage
 * source from the pool at that same spot. Awake reads damage, interval, delay, size and radius
 * from challengeData[id].variables in that order.
 */
using System.Collections;
using UnityEngine;
using Dorradex.Managers;

public class SpikesHandicap : RoomHandicap
{
    [SerializeField] private GameObject spikeRiseDS;
    [SerializeField] private GameObject dsMarkerFX;
    [SerializeField] private int numSpikes;
    private float spikeDamage;
    private float timeBetweenSpikes;
    private float spikeDelay;
    private float spikeSize;
    private float spikeRadius;

    private bool activated = false;

    private int spikeId;
    private int spikeRiseMarkId;

    private float spikesTimer;

    protected override void Awake()
    {
        base.Awake();

        spikeDamage = challengeData[id].variables[0];
        timeBetweenSpikes = challengeData[id].variables[1];

        spikeDelay = challengeData[id].variables[2];
        spikeSize = challengeData[id].variables[3];
        spikeRadius = challengeData[id].variables[4];

        // One template spike is created under the enemy root with its damage and size set, then
        // handed to the pool manager with numSpikes as the count. Its id is used to fetch spikes
        // later.
        DamageSource ds = Instantiate<GameObject>(spikeRiseDS, WorldManager.Instance.GetEnemyRoot()).GetComponent<DamageSource>();
        ds.SetDamage(spikeDamage);
        ds.SetSize(spikeSize);
        RunManager.Instance.GetPoolManager().AddDamageSource(ds.gameObject, numSpikes);
        spikeId = ds.GetId();

        spikeRiseMarkId = RunManager.Instance.GetParticleManager().AddParticleSystem(dsMarkerFX, numSpikes, true, WorldManager.Instance.GetEnemyRoot());

        eventBus.Subscribe<OnWavesStarted>(OnWavesStarted);
        eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);
    }

    private void FixedUpdate()
    {
        if (activated)
        {
            // The timer isn't reset on wave start, so time gathered before the last wave ended
            // carries over.
            spikesTimer += Time.deltaTime;
            if (spikesTimer > timeBetweenSpikes)
            {
                Vector3 spawnPos = WorldManager.Instance.GetFloorPoint(RunManager.Instance.GetActivePlayer().GetPosition(), spikeRadius, false, true);
                spawnPos.y = RunManager.Instance.GetActivePlayer().GetPosition().y + 0.3f;
                StartCoroutine(SpawnSpikeRiseMark(spawnPos));

                spikesTimer = 0;
            }
        }
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnWavesStarted>(OnWavesStarted);
        eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
    }

    private IEnumerator SpawnSpikeRiseMark(Vector3 position)
    {
        ParticleSystem spawnFX = RunManager.Instance.GetParticleManager().GetParticleSystem(spikeRiseMarkId);
        spawnFX.transform.position = position;
        spawnFX.transform.localScale = Vector3.one * spikeSize;
        spawnFX.Play();

        // position was captured when the mark appeared, so the spike rises there even if the
        // player has moved.
        yield return new WaitForSeconds(spikeDelay);

        DamageSource spike = RunManager.Instance.GetPoolManager().GetDamageSource(spikeId);
        if (spike != null)
        {
            spike.gameObject.SetActive(true);
            spike.SetPosition(position);
        }
    }

    private void OnWavesStarted(OnWavesStarted eventData)
    {
        activated = true;
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        activated = false;
        // Pending marks are cancelled, so no spike rises after waves end.
        StopAllCoroutines();
    }
}
