/// <summary>
/// Variant of a playable character; the value indexes per-variant lists and its lower-case name builds localisation keys.
/// </summary>
public enum CharacterVariant
{
    Alpha,
    Beta,
    Gamma
}
