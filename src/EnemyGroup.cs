using System;
using System.Collections.Generic;

/// <summary>
/// Enemy prefabs of a group by difficulty.
/// </summary>
[Serializable]
public class EnemyGroup
{
    public List<EnemyBehaviour> easy = new List<EnemyBehaviour>();
}
