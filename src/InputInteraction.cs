/// <summary>
/// Player action a key prompt or rebinding refers to (other values are set as numbers in scene data).
/// </summary>
public enum InputInteraction
{
    MoveDown,
    MoveLeft,
    MoveRight,
    MovementAnalogic
}
