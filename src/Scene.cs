/// <summary>
/// Scene of the game. Values are build indexes (AppController casts between them and buildIndex).
/// </summary>
public enum Scene
{
    NULL_SCENE,
    Logo,
    Start,
    Hub,
    Run,
    RunHub,
    Tutorial,
    Arena,
    World1,
    World2,
    World3,
    WorldFinal,
    End,
    DebugRooms,
    DebugEnemies
}
