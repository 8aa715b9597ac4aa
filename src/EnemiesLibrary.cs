/*
 * Per-world pools of enemy prefabs stored as a ScriptableObject asset, with a lookup that joins a
 * world's base and generic easy lists and returns the first enemy whose type id matches.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[System.Serializable]
public struct WorldEnemyGroup
{
    public EnemyGroup baseEnemies;
    public EnemyGroup genericEnemies;

    public EnemyBehaviour ReturnEnemyBasedOnIdAndDif(int id, int difficulty)
    {
        List<EnemyBehaviour> baseAndGenericEnemies = new List<EnemyBehaviour>();
        //hardcodeado
        difficulty = (int)Difficulty.Easy;
        #region Join Lists

        // Because difficulty was just set to Easy, this branch always runs.
        if(difficulty == (int)Difficulty.Easy)
        {
            // Union drops duplicate references, so an enemy that is in both groups appears once.
            baseAndGenericEnemies = baseEnemies.easy.Union(genericEnemies.easy).ToList();
        }

        #endregion

        //Finds the enemy with the corresponding ID
        for (int i = 0; i < baseAndGenericEnemies.Count; i++)
        {
            // Compares the enemy type's enum value cast to int; the first match wins.
            if ((int)baseAndGenericEnemies[i].GetEnemyType() == id)
            {
                return baseAndGenericEnemies[i];
            }
        }

        Debug.LogWarning("Error returning enemy with ID: " + id + " from library. First enemy of the library returned instead.");
        return baseAndGenericEnemies[0];
    }
}

[CreateAssetMenu(fileName = "EnemiesLibrary", menuName = "Deflector/EnemiesLibrary", order = 2)]
public class EnemiesLibrary : ScriptableObject
{
    public WorldEnemyGroup bloodWorldEnemies;
    public WorldEnemyGroup poisonWorldEnemies;
    public WorldEnemyGroup laserWorldEnemies;
    public WorldEnemyGroup nestWorldEnemies;
    public WorldEnemyGroup dustWorldEnemies;
}
