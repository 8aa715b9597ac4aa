/*
 * Plans and runs enemy waves for each room, driven by event-bus messages. A world load selects
 * that world's enemy tables and difficulty. A combat or challenge room load gathers the room's
 * spawn points, works out a wave count, and builds every wave up front, instantiating each enemy
 * disabled through PoolEnemy. Player spawn starts the first wave, and StartWave places its enemies
 * at spawn points. Deaths empty spawnedEnemies; each time it empties, the next wave follows after
 * a delay, until maxWaves reaches zero and completion is published.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dorradex.Managers;

public class WaveManager : MonoBehaviour
{
    private IEventBus eventBus;
    private int difficulty;
    private World currentWorld;
    private RoomType currentRoomType;

    /// <summary>
    /// Counts the waves still to run, not a fixed total. CreateRoomWaves raises it to the number
    /// built, and each cleared wave lowers it by one, so maxWaves - 1 is also the index of the wave
    /// StartWave spawns.
    /// </summary>
    public int maxWaves;
    /// <summary>
    /// Set once a room's waves are all cleared, or when the room has no type; while it is set,
    /// enemy deaths no longer advance waves.
    /// </summary>
    private bool deactivated;
    /// <summary>
    /// True only after waves were built for the room, by room load or ForceWavesCreation; it gates
    /// the wave start on player spawn.
    /// </summary>
    private bool enableSpawns;

    [Header("WAVES")]
    [SerializeField] private List<EnemySpawn> spawns;
    [SerializeField] private List<EnemySpawn> keySpawns;
    private List<Wave> waves;

    private List<WaveEnemyInfo> worldEnemiesInfo;
    private List<WaveEnemyInfo> neutralEnemiesInfo;

    [Header("POOL")]
    [SerializeField] private EnemiesLibrary enemiesLibrary;
    /// <summary>
    /// Enemies currently counted toward clearing the wave. The wave ends only when this list
    /// empties, so enemies added through AddEnemy also keep the wave open.
    /// </summary>
    [SerializeField] private List<EnemyBehaviour> spawnedEnemies;

    [Header("DEBUG")]
    [SerializeField] private bool debug;

    /// <summary>
    /// Tuning values copied from the general library's wave generator in Awake. The normal values
    /// set each wave's point budget, the elite values the elite count, and the waves values the
    /// wave count.
    /// </summary>
    private float normalBase;
    private float normalInc;
    private float normalCost;
    private float normalNodeMult;

    private float eliteBase;
    private float eliteInc;
    private float eliteCost;
    private float eliteNodeMult;

    private float wavesBase;
    private float wavesCost;
    private float wavesInc;
    private float wavesNodeMult;

    /// <summary>
    /// Percent spread for the random multiplier; for example, 10 gives a factor between 0.9 and
    /// 1.1.
    /// </summary>
    private float randomness;


    /// <summary>
    /// The inspector lists are replaced with empty ones here, so spawn points come only from
    /// CreateSpawns. Tuning values are read once, so later changes to the library do not reach this
    /// instance.
    /// </summary>
    private void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnWorldLoaded>(OnWorldLoaded);
        eventBus.Subscribe<OnRoomLoaded>(OnRoomLoaded);
        eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Subscribe<OnPlayerSpawn>(OnPlayerSpawn);

        spawns = new List<EnemySpawn>();
        keySpawns = new List<EnemySpawn>();
        spawnedEnemies = new List<EnemyBehaviour>();

        normalBase = AppController.Instance.GetStatsManager().GetGeneralLibrary().waveGenerator.normalBase;
        normalInc = AppController.Instance.GetStatsManager().GetGeneralLibrary().waveGenerator.normalInc;
        normalNodeMult = AppController.Instance.GetStatsManager().GetGeneralLibrary().waveGenerator.normalNodeMult;

        eliteBase = AppController.Instance.GetStatsManager().GetGeneralLibrary().waveGenerator.eliteBase;
        eliteInc = AppController.Instance.GetStatsManager().GetGeneralLibrary().waveGenerator.eliteInc;
        eliteCost = AppController.Instance.GetStatsManager().GetGeneralLibrary().waveGenerator.eliteCost;
        eliteNodeMult = AppController.Instance.GetStatsManager().GetGeneralLibrary().waveGenerator.eliteNodeMult;

        wavesBase = AppController.Instance.GetStatsManager().GetGeneralLibrary().waveGenerator.wavesBase;
        wavesCost = AppController.Instance.GetStatsManager().GetGeneralLibrary().waveGenerator.wavesCost;
        wavesInc = AppController.Instance.GetStatsManager().GetGeneralLibrary().waveGenerator.wavesInc;
        wavesNodeMult = AppController.Instance.GetStatsManager().GetGeneralLibrary().waveGenerator.wavesNodeMult;
        randomness = AppController.Instance.GetStatsManager().GetGeneralLibrary().waveGenerator.randomness;
    }

    /// <summary>
    /// Unsubscribes the same five handlers that Awake registered, so the bus keeps no callbacks to
    /// the destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnRoomLoaded>(OnRoomLoaded);
        eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
        eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Unsubscribe<OnPlayerSpawn>(OnPlayerSpawn);
    }

    private IEnumerator WaitForWave(float time)
    {
        yield return new WaitForSeconds(time);
        StartWave();
    }

    /// <summary>
    /// Spawns the wave at index maxWaves - 1, so waves run from the end of the list toward index 0.
    /// When key spawns exist, each enemy has a keySpawnProbability percent chance to go to a random
    /// key spawn; a value of 30 passes when Random.Range(0, 100) returns 0 to 29. Otherwise the
    /// enemy goes to a random regular spawn, so at least one regular spawn must exist.
    /// </summary>
    public void StartWave()
    {
        foreach (SpawnableEnemy enem in waves[maxWaves - 1].spawnableEnemies)
        {
            int spawnID;
            if (Random.Range(0, 100) < enem.keySpawnProbability && keySpawns.Count > 0)
            {
                spawnID = Random.Range(0, keySpawns.Count);
                keySpawns[spawnID].CreateEnemy(enem.enemy);
            }
            else
            {
                spawnID = Random.Range(0, spawns.Count);
                spawns[spawnID].CreateEnemy(enem.enemy);
            }
            // Registers the pre-made enemy, so its death counts toward clearing this wave.
            spawnedEnemies.Add(enem.enemy);
        }

        eventBus.Publish(new OnWavesStarted());
    }

    /// <summary>
    /// Only three worlds have wave tables here; for any other world the previous tables stay in
    /// place.
    /// </summary>
    private void LoadWaves(World newWorld)
    {
        switch (newWorld)
        {
            case World.BLOOD:
                worldEnemiesInfo = AppController.Instance.GetStatsManager().GetWavesLibrary().bloodBase;
                neutralEnemiesInfo = AppController.Instance.GetStatsManager().GetWavesLibrary().bloodNeutral;
                break;
            case World.POISON:
                worldEnemiesInfo = AppController.Instance.GetStatsManager().GetWavesLibrary().poisonBase;
                neutralEnemiesInfo = AppController.Instance.GetStatsManager().GetWavesLibrary().poisonNeutral;
                break;
            case World.LASER:
                worldEnemiesInfo = AppController.Instance.GetStatsManager().GetWavesLibrary().laserBase;
                neutralEnemiesInfo = AppController.Instance.GetStatsManager().GetWavesLibrary().laserNeutral;
                break;
        }
    }

    /// <summary>
    /// Rebuilds all waves for the room and resets maxWaves to the number built. Each wave draws its
    /// own point budget and three enemy types: a random world type, a second world type with a
    /// different id, and a neutral type whose id differs from both. When eliteEnemies is set, some
    /// of each wave's enemies become elite.
    /// </summary>
    public void CreateRoomWaves(int num, bool eliteEnemies)
    {
        waves = new List<Wave>();
        maxWaves = 0;
        for (int i = 0; i < num; i++)
        {
            float roomsPoints = GetRoomPoints();

            List<WaveEnemyInfo> enemyTypes = new List<WaveEnemyInfo>();
            int numValidEnemies = 3;
            enemyTypes.Add(worldEnemiesInfo[Random.Range(0, worldEnemiesInfo.Count)]);
            List<int> usedTypes = new List<int>();
            usedTypes.Add(enemyTypes[0].id);
            for (int j = 1; j < numValidEnemies; j++)
            {
                WaveEnemyInfo newEnemy = new WaveEnemyInfo();
                // This placeholder id forces the while loop to draw at least once.
                newEnemy.id = 9999;
                int iter = 0;
                while (usedTypes.Contains(newEnemy.id) || newEnemy.id == 9999)
                {
                    if (j == 1)
                    {
                        newEnemy = worldEnemiesInfo[Random.Range(0, worldEnemiesInfo.Count)];
                    }
                    else
                    {
                        newEnemy = neutralEnemiesInfo[Random.Range(0, neutralEnemiesInfo.Count)];
                    }

                    iter++;

                    // After 1000 draws, the last pick is kept even if its id repeats, so the loop
                    // ends even when a table has too few distinct ids.
                    if (iter > 1000) break;
                }
                usedTypes.Add(newEnemy.id);
                enemyTypes.Add(newEnemy);
            }

            Wave newWave = SpendRoomPoints(roomsPoints, enemyTypes);

            if (eliteEnemies)
            {
                CreateEliteEnemies(ref newWave);
            }

            waves.Add(newWave);
            maxWaves++;
        }
    }

    /// <summary>
    /// Fills one wave by buying enemies until pointsSpent reaches roomPoints. A random type is
    /// bought if it fits. If it does not, the first type in list order that fits is bought instead.
    /// If no type fits, the cheapest is bought anyway, which overshoots the budget and ends the
    /// loop. Example: budget 10, costs 4, 3 and 6, 8 already spent, random pick 6. None of the
    /// three fits, so the cheapest (3) is bought and 11 is spent.
    /// </summary>
    private Wave SpendRoomPoints(float roomPoints, List<WaveEnemyInfo> enemyTypes)
    {
        Wave newWave = new Wave();
        newWave.spawnableEnemies = new List<SpawnableEnemy>();
        float pointsSpent = 0;

        while (pointsSpent < roomPoints)
        {
            int iter = 0;
            int randomType = Random.Range(0, enemyTypes.Count);

            if (pointsSpent + enemyTypes[randomType].points <= roomPoints)
            {
                pointsSpent += enemyTypes[randomType].points;
                newWave.AddEnemy(enemyTypes[randomType].id, enemyTypes[randomType].keySpawnProb, PoolEnemy(
                    enemyTypes[randomType].id));
            }
            else
            {
                bool enemyCreated = false;
                WaveEnemyInfo cheapestEnemy = new WaveEnemyInfo();
                for (int i = 0; i < enemyTypes.Count; i++)
                {
                    // Pick enemies per order
                    if (!enemyCreated && pointsSpent + enemyTypes[i].points <= roomPoints)
                    {
                        pointsSpent += enemyTypes[i].points;
                        newWave.AddEnemy(enemyTypes[i].id, enemyTypes[i].keySpawnProb, PoolEnemy(
                            enemyTypes[i].id));
                        enemyCreated = true;
                    }
                    else if (cheapestEnemy.points == 0 || enemyTypes[i].points < cheapestEnemy.points)
                    {
                        cheapestEnemy = enemyTypes[i];
                    }                    
                }

                // If there are no cheap enemies and we are past the maximum available points, 
                // start adding the cheapest enemy
                if (!enemyCreated)
                {
                    for (int i = 0; i < enemyTypes.Count; i++)
                    {
                        if (enemyTypes[i] == cheapestEnemy)
                        {
                            pointsSpent += cheapestEnemy.points;
                            newWave.AddEnemy(cheapestEnemy.id, cheapestEnemy.keySpawnProb, PoolEnemy(
                                cheapestEnemy.id));
                        }
                    }                    
                }
            }            

            iter++;
            if (iter > 100) break;
        }

        return newWave;
    }

    /// <summary>
    /// Only enemies whose CanBeElite returns true are candidates. If the elite count covers them
    /// all, all of them convert. Otherwise, distinct candidates are drawn at random until the count
    /// is used up or 1000 draws pass; a count of 2 with 5 candidates converts 2 different enemies.
    /// </summary>
    private void CreateEliteEnemies(ref Wave newWave)
    {
        // Get num of elites from room wavepoints
        int eliteNum = GetEliteEnemiesNum();

        // Make a list with those enemies that can be elite
        List<SpawnableEnemy> possibleElites = new List<SpawnableEnemy>();
        for (int i = 0; i < newWave.spawnableEnemies.Count; i++)
        {
            if (newWave.spawnableEnemies[i].enemy.CanBeElite())
            {
                possibleElites.Add(newWave.spawnableEnemies[i]);
            }
        }

        // Check that there are enough to transform to elite
        if (eliteNum >= possibleElites.Count)
        {
            for (int i = 0; i < possibleElites.Count; i++)
            {
                possibleElites[i].enemy.TransformToElite();
            }
        }
        else
        {
            List<int> chosenElites = new List<int>();
            int iterations = 0;
            while (eliteNum > 0)
            {
                int randomEnemy = Random.Range(0, possibleElites.Count);
                if (!chosenElites.Contains(randomEnemy))
                {
                    possibleElites[randomEnemy].enemy.TransformToElite();
                    chosenElites.Add(randomEnemy);
                    eliteNum--;
                }
                iterations++;
                if (iterations > 1000)
                    break;
            }
        }
    }

    /// <summary>
    /// Instantiates the prefab for this id at the current difficulty under the enemy root and
    /// disables it at once, so each planned enemy exists hidden until StartWave hands it to a spawn
    /// point. Returns null for a world that has no case here.
    /// </summary>
    private EnemyBehaviour PoolEnemy(int id)
    {
        EnemyBehaviour enemy = null;
        switch (currentWorld)
        {
            case World.BLOOD:
                enemy = Instantiate(enemiesLibrary.bloodWorldEnemies.ReturnEnemyBasedOnIdAndDif(id, difficulty).gameObject, WorldManager.Instance.GetEnemyRoot()).GetComponent<EnemyBehaviour>();
                break;
            case World.POISON:
                enemy = Instantiate(enemiesLibrary.poisonWorldEnemies.ReturnEnemyBasedOnIdAndDif(id, difficulty).gameObject, WorldManager.Instance.GetEnemyRoot()).GetComponent<EnemyBehaviour>();
                break;
            case World.LASER:
                enemy = Instantiate(enemiesLibrary.laserWorldEnemies.ReturnEnemyBasedOnIdAndDif(id, difficulty).gameObject, WorldManager.Instance.GetEnemyRoot()).GetComponent<EnemyBehaviour>();
                break;
            case World.NEST:
                enemy = Instantiate(enemiesLibrary.nestWorldEnemies.ReturnEnemyBasedOnIdAndDif(id, difficulty).gameObject, WorldManager.Instance.GetEnemyRoot()).GetComponent<EnemyBehaviour>();
                break;
            case World.DUST:
                enemy = Instantiate(enemiesLibrary.dustWorldEnemies.ReturnEnemyBasedOnIdAndDif(id, difficulty).gameObject, WorldManager.Instance.GetEnemyRoot()).GetComponent<EnemyBehaviour>();
                break;
        }
        
        if (enemy != null)
            enemy.DisableEntity();

        return enemy;
    }

    public void AddEnemy(EnemyBehaviour enemyToAdd)
    {
        spawnedEnemies.Add(enemyToAdd);
    }

    public void RemoveEnemy(EnemyBehaviour enemyToRemove)
    {
        spawnedEnemies.Remove(enemyToRemove);
    }

    /// <summary>
    /// Sorts spawnedEnemies by squared distance and stores the sorted copy back in the field, so
    /// the result comes out nearest first. Any list obtained earlier from GetActiveEnemies is no
    /// longer the one being updated. Enemies beyond range, or exactly at position, are left out.
    /// </summary>
    public List<EnemyBehaviour> GetClosestEnemies(Vector3 position, float range)
    {
        List<EnemyBehaviour> returnList = new List<EnemyBehaviour>();
        if (spawnedEnemies.Count > 0)
        {
            spawnedEnemies = spawnedEnemies.OrderBy(d => (d.GetPosition() - position).sqrMagnitude).ToList();
        }
        for(int i = 0; i < spawnedEnemies.Count; i++)
        {            
            if (Vector3.Distance(spawnedEnemies[i].GetPosition(), position) <= range && spawnedEnemies[i].GetPosition() != position) 
            {
                returnList.Add(spawnedEnemies[i]);
            }            
        }

        return returnList;
    }

    public List<EnemyBehaviour> GetActiveEnemies()
    {
        return spawnedEnemies;
    }

    public void ClearWaveDetails()
    {
        spawnedEnemies.Clear();
        foreach(Wave wave in waves)
        {
            wave.ClearSpawnableEnemies();
        }
    }

    public void DeactivateActiveEnemies()
    {
        for (int i = 0; i < spawnedEnemies.Count; i++)
        {
            spawnedEnemies[i].DisableEntity();
        }
    }

    public void KillActiveEnemies()
    {
        for (int i = 0; i < spawnedEnemies.Count; i++)
        {
            spawnedEnemies[i].KillEnemy();
        }
    }

    /// <summary>
    /// Appends to the existing spawn lists, so callers clear those lists first, as OnRoomLoaded and
    /// ForceWavesCreation do.
    /// </summary>
    public void CreateSpawns()
    {
        foreach (EnemySpawn s in WorldManager.Instance.GetWorldRoot().GetComponentsInChildren<EnemySpawn>())
        {
            if (s.IsKeySpawn())
            {
                keySpawns.Add(s);
            }
            else
            {
                spawns.Add(s);
            }
        }
    }

    /// <summary>
    /// A wave's budget is (normalBase + worlds * normalInc + nodes * normalNodeMult) * spread. For
    /// example, 10 + 1 * 5 + 2 * 1 = 17, and a spread of 0.9 to 1.1 gives about 15.3 to 18.7.
    /// </summary>
    private float GetRoomPoints()
    {
        float randomMultiplier = Random.Range(1 - (randomness * 0.01f), 1 + (randomness * 0.01f));
        int worldsCompleted = RunManager.Instance.GetWorldsCompleted();
        int nodesCompleted = RunManager.Instance.GetNodesCompleted();

        float roomPoints = (normalBase + worldsCompleted * normalInc + nodesCompleted * normalNodeMult) * randomMultiplier;

        return roomPoints;
    }

    /// <summary>
    /// The scaled elite budget is divided by eliteCost, truncated, and raised to at least 1. A
    /// budget of 3 with eliteCost 2 gives 1; a budget of 1.5 with cost 2 gives 0, which is raised
    /// to 1.
    /// </summary>
    private int GetEliteEnemiesNum()
    {
        float randomMultiplier = Random.Range(1 - (randomness * 0.01f), 1 + (randomness * 0.01f));
        int worldsCompleted = RunManager.Instance.GetWorldsCompleted();
        int nodesCompleted = RunManager.Instance.GetNodesCompleted();

        int eliteEnemies = (int)(((eliteBase + worldsCompleted * eliteInc + nodesCompleted * eliteNodeMult) *
            randomMultiplier) / eliteCost);

        eliteEnemies = eliteEnemies == 0 ? 1 : eliteEnemies;

        return eliteEnemies;
    }

    /// <summary>
    /// Applies the same scaling to the wave count, truncated and raised to at least 1; for example,
    /// 5.4 points with wavesCost 2 gives 2 waves.
    /// </summary>
    private int GetWaveNum()
    {
        float randomMultiplier = Random.Range(1 - (randomness * 0.01f), 1 + (randomness * 0.01f));
        int worldsCompleted = RunManager.Instance.GetWorldsCompleted();
        int nodesCompleted = RunManager.Instance.GetNodesCompleted();
        float roomWavePoints = (wavesBase + worldsCompleted * wavesInc + nodesCompleted * wavesNodeMult) *
            randomMultiplier;

        if ((int)(roomWavePoints / wavesCost) == 0)
            return 1;

        return (int)(roomWavePoints / wavesCost);
    }

    /// <summary>
    /// Returns the number of waves still to run, counting the current one, because maxWaves drops
    /// as each wave clears.
    /// </summary>
    public int GetCurrentWave()
    {
        return maxWaves;
    }

    public bool IsLastEnemy(EnemyBehaviour lastEnemy)
    {
        return spawnedEnemies.Count == 1 && lastEnemy == spawnedEnemies[0];
    }

    /// <summary>
    /// Counts every planned enemy across all waves, including waves not yet started and enemies
    /// already killed.
    /// </summary>
    public int GetCurrentRoomTotalEnemies()
    {
        int totalEnemies = 0;

        if (waves != null)
        {
            foreach (Wave wave in waves)
            {
                totalEnemies += wave.spawnableEnemies.Count;
            }
        }    

        return totalEnemies;
    }

    #region observers

    /// <summary>
    /// The difficulty used to pick prefabs is the number of worlds completed at the moment the
    /// world loads.
    /// </summary>
    private void OnWorldLoaded(OnWorldLoaded eventData)
    {
        LoadWaves(eventData.WorldLoaded);
        difficulty = RunManager.Instance.GetWorldsCompleted();
        currentWorld = RunManager.Instance.GetCurrentWorld();
    }

    /// <summary>
    /// Defers the check to a coroutine, so it runs at end of frame rather than inside the death
    /// event.
    /// </summary>
    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        StartCoroutine(CheckWaveFinished(eventData));
    }

    /// <summary>
    /// Once the last tracked enemy is gone, the wave count drops by one. If waves remain, the next
    /// starts after 1.5 seconds; otherwise completion and bullet clearing are published, and
    /// deactivated stops further checks. With 3 waves, StartWave runs index 2, then 1, then 0, and
    /// the third clear publishes OnWavesFinished.
    /// </summary>
    private IEnumerator CheckWaveFinished(OnEnemyDeath eventData)
    {
        yield return new WaitForEndOfFrame();
        if (!deactivated)
        {
            spawnedEnemies.Remove(eventData.Enemy);
            if (spawnedEnemies.Count <= 0)
            {
                maxWaves--;

                if (maxWaves > 0)
                {
                    spawnedEnemies.Clear();
                    StartCoroutine(WaitForWave(1.5f));
                }
                else
                {
                    eventBus.Publish(new OnWavesFinished(WorldManager.Instance.GetActiveRoom()));
                    eventBus.Publish(new DestroyAllBullets());
                    deactivated = true;
                }
            }
        }

    }

    /// <summary>
    /// Boss, quest and shop rooms get no waves and leave enableSpawns false, and a NO_TYPE room
    /// also sets deactivated so that deaths are ignored. Any other room type rebuilds its spawn
    /// points and waves, with elites only for ELITE_COMBAT.
    /// </summary>
    private void OnRoomLoaded(OnRoomLoaded eventData)
    {
        deactivated = false;
        enableSpawns = false;

        currentRoomType = eventData.Room.GetRoomType();

        if (currentRoomType != RoomType.NO_TYPE)
        {
            if (currentRoomType != RoomType.BOSS && currentRoomType != RoomType.QUEST && currentRoomType != RoomType.SHOP)
            {
                spawns.Clear();
                keySpawns.Clear();
                enableSpawns = true;
                CreateSpawns();

                int numWaves = GetWaveNum();

                CreateRoomWaves(numWaves, currentRoomType == RoomType.ELITE_COMBAT);
            }
        }
        else
        {
            deactivated = true;
        }
    }

    /// <summary>
    /// Builds waves the way a combat room load does, but with the given count and elite flag and no
    /// room-type check; it does not start them.
    /// </summary>
    public void ForceWavesCreation(int wavesNum, bool eliteEnemies)
    {
        spawns.Clear();
        keySpawns.Clear();
        enableSpawns = true;
        CreateSpawns();
        CreateRoomWaves(wavesNum, eliteEnemies);
    }

    /// <summary>
    /// Challenge rooms start their first wave after 2 seconds, and normal and elite combat rooms
    /// start it at once; other room types do not start here, even with enableSpawns set.
    /// </summary>
    private void OnPlayerSpawn(OnPlayerSpawn eventData)
    {
        if (enableSpawns)
        {
            if(currentRoomType == RoomType.CHALLENGE)
            {
                StartCoroutine(WaitForWave(2f));
            }
            else if (currentRoomType == RoomType.NORMAL_COMBAT || currentRoomType == RoomType.ELITE_COMBAT)
            {
                StartWave();
            }
        }
    }

    private void OnRoomUnloaded(OnRoomUnloaded eventData)
    {
        if (eventData.Room.GetRoomType() == RoomType.NORMAL_COMBAT || eventData.Room.GetRoomType() == RoomType.ELITE_COMBAT || eventData.Room.GetRoomType() == RoomType.CHALLENGE)
            ClearWaveDetails();
    }

    #endregion
}
