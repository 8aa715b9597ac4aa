/*
 * Announces a purchased virus unlock, carrying the unlocked mutation family.
 */
using Dorradex.Managers;

public class OnVirusUnlockPurchased : Event
{
    public MutationFamily MutationFamily;

    public OnVirusUnlockPurchased(MutationFamily mutationFamily)
    {
        MutationFamily = mutationFamily;
    }
}
