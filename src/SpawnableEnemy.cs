/// <summary>
/// Enemy of a wave: its id, the chance in percent that it goes to a key spawn, and the instance.
/// </summary>
public class SpawnableEnemy
{
    public int id;
    public int keySpawnProbability;
    public EnemyBehaviour enemy;
}
