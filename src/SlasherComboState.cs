/// <summary>
/// Step of the Slasher's three-hit combo; the values are consecutive.
/// </summary>
public enum SlasherComboState
{
    One,
    Two,
    Three
}
