/// <summary>
/// Playable character; cast from 0..3 in menus and its lower-case name builds localisation keys.
/// </summary>
public enum CharacterType
{
    Eradicator,
    Slasher,
    Gunslinger,
    Spark
}
