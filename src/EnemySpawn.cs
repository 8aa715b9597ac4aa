/*
 * Moves a given enemy to a floor point that the world manager picks around this spawn within
 * radius, then initialises the enemy.
 */
using UnityEngine;
using Dorradex.Managers;

public class EnemySpawn : MonoBehaviour
{
    [SerializeField] private float radius = 1;
    [SerializeField] private bool keySpawn;

    public void CreateEnemy(EnemyBehaviour enemy)
    {
        EnemyBehaviour spawnedEnemy = enemy;
        spawnedEnemy.transform.position = WorldManager.Instance.GetFloorPoint(transform.position, radius, false, true);
        spawnedEnemy.Init();
    }

    public bool IsKeySpawn()
    {
        return keySpawn;
    }
}
