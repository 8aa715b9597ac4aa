/// <summary>
/// Kind of skill; its lower-case name builds localisation keys.
/// </summary>
public enum SkillType
{
    None,
    Neutral,
    Alteration,
    Stat
}
