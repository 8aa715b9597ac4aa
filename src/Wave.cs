/*
 * Holds one wave's enemies, each with an id, a key-spawn chance and a pre-made enemy.
 * spawnableEnemies must be assigned a list before AddEnemy or ClearSpawnableEnemies is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class Wave
{
    [HideInInspector] public List<SpawnableEnemy> spawnableEnemies;

    public void AddEnemy(int newId, int newKeySpawn, EnemyBehaviour enemy)
    {
        SpawnableEnemy newEnemy = new SpawnableEnemy() { id = newId, keySpawnProbability = newKeySpawn, enemy = enemy };
        spawnableEnemies.Add(newEnemy);
    }

    public void ClearSpawnableEnemies()
    {
        spawnableEnemies.Clear();
    }
}
