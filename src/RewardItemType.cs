/// <summary>
/// Reward a room, orb or shop gives.
/// </summary>
public enum RewardItemType
{
    NoItem,
    Health,
    Cells,
    NeuralCells,
    Dna,
    Virus,
    DamageSkill,
    DeflectSkill,
    SupportSkill,
    StatSkill
}
