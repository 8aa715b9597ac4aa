/// <summary>
/// Kind of DNA unlock a challenge grants; its lower-case name builds localisation keys.
/// </summary>
public enum DnaUnlockType
{
    Alteration,
    Variation
}
