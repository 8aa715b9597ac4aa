/// <summary>
/// How far the player has got through the game, as ProgressionManager reports it.
/// </summary>
public enum GameStage
{
    NO_STAGE,
    STAGE_ZERO,
    STAGE_ONE,
    STAGE_TWO,
    STAGE_THREE,
    PROGRESSION,
    Tutorial
}
