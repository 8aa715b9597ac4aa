/// <summary>
/// Device family the player is using.
/// </summary>
public enum InputType
{
    MouseKeyboard,
    Controller
}
