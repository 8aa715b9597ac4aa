/// <summary>
/// Artifact skills; the int value is the id passed to ProgressionManager.UnlockArtifactSkill.
/// </summary>
public enum ArtifactSkillsList
{
    Eradicator_Boomerang_PickUpAlteration,
    Eradicator_Boomerang_DeflectedDamage,
    Slasher_ThrowSword_PickUpAlteration,
    Slasher_ThrowSword_MultiSword,
    Gunslinger_ShootSpecial_PickUpAlteration,
    Gunslinger_ShootSpecial_Traps,
    Spark_ThrowOrb_OrbitingOrb,
    Spark_ThrowOrb_OrderlyOrbs
}
