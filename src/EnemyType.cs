/// <summary>
/// Enemy kind; the value is the enemy's entity id, which must match the id of its entry in the enemy data and in the
/// wave lists. Ordinary enemies use ids below 100 set as numbers in their prefab data; the bosses and their parts
/// named by the code take the ids from 100.
/// </summary>
public enum EnemyType
{
    HornedGiant = 100,
    ToxicTentacles = 101,
    ShootingTentacle = 102,
    McQueen = 103,
    CrystalShell = 104,
    Bastion = 105,
    Macarena = 106
}
