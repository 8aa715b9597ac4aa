/// <summary>
/// Gamepad family whose button sprites are shown; the value is the settings dropdown index.
/// </summary>
public enum ControllerType
{
    XBOX,
    PS4,
    Switch
}
