/*
 * Grants a reward when the player interacts with this orb, and orbType sets the kind of reward.
 * Start caches the run, unlock and reward-table references and the trigger collider. Interact
 * leads to PickOrb, which applies the reward, publishes OnRewardItemPicked with the orb type and
 * destroys the object. Quantities come from the reward table entry for the current number of
 * completed worlds, with percentage unlock bonuses for health and cells.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class RewardOrb : InteractiveObject
{
    private RunManager runManager;
    private UnlocksProgression unlocks;
    private List<RewardsQuantityData> quantityData;
    private AudioEntity audioEntity;
    [SerializeField] private RewardItemType orbType;

    protected override void Start()
    {
        base.Start();
        runManager = RunManager.Instance;
        unlocks = AppController.Instance.GetProgressionManager().GetUnlocks();
        quantityData = AppController.Instance.GetStatsManager().GetGeneralLibrary().rewards;
        // trigger is an inherited field; here it is set to this object's SphereCollider.
        trigger = GetComponent<SphereCollider>();
        audioEntity = GetComponent<AudioEntity>();
    }
    protected override void Interact()
    {
        base.Interact();
        PickOrb();
    }

    public void PickOrb()
    {
        GiveReward();
        // Published after the reward is applied and before destruction; InitialSkill hides itself
        // on this event.
        eventBus.Publish(new OnRewardItemPicked(orbType));
        Destroy(gameObject);
    }

    private void GiveReward()
    {
        int quantity;
        switch (orbType)
        {
            case RewardItemType.Health:
                audioEntity.Play("heal");
                // The bonus percentage is added and the fraction truncated: a base of 10 with a 15
                // percent bonus gives 10 + (int)1.5 = 11.
                quantity = GetRewardQuantity("health") + (int)(GetRewardQuantity("health") * (unlocks.GetHealthOrbBonus() / 100f));
                runManager.GetActivePlayer().Heal(quantity, false);
                runManager.GetActivePlayer().GetParticles().healthPickUp.Play();
                runManager.GetParticleManager().DisplayRewardQuantity(quantity, RewardItemType.Health, transform.position);
                break;
            case RewardItemType.DeflectSkill:
                audioEntity.Play("mutation");
                // Skill orbs give no quantity; they ask DnaManager for two mutation choices of
                // their family.
                DnaManager.Instance.CreateBaseMutationChoices(MutationFamily.Deflect, 2);
                audioEntity.Play("characterSkillOrb");
                runManager.GetActivePlayer().GetParticles().orbPickUp.Play();
                break;
            case RewardItemType.DamageSkill:
                audioEntity.Play("mutation");
                DnaManager.Instance.CreateBaseMutationChoices(MutationFamily.Damage, 2);
                audioEntity.Play("characterSkillOrb");
                runManager.GetActivePlayer().GetParticles().orbPickUp.Play();
                break;
            case RewardItemType.SupportSkill:
                audioEntity.Play("mutation");
                DnaManager.Instance.CreateBaseMutationChoices(MutationFamily.Support, 2);
                audioEntity.Play("characterSkillOrb");
                runManager.GetActivePlayer().GetParticles().orbPickUp.Play();
                break;
            case RewardItemType.StatSkill:
                audioEntity.Play("mutation");
                DnaManager.Instance.CreateStatMutationChoices(2);
                audioEntity.Play("characterSkillOrb");
                runManager.GetActivePlayer().GetParticles().orbPickUp.Play();
                break;
            case RewardItemType.Cells:
                audioEntity.Play("cells");
                quantity = GetRewardQuantity("cells") + (int)(GetRewardQuantity("cells") * (unlocks.GetCellsOrbBonus() / 100f));
                AppController.Instance.GetProgressionManager().EarnCells(quantity);
                runManager.GetActivePlayer().GetParticles().orbPickUp.Play();
                runManager.GetParticleManager().DisplayRewardQuantity(quantity, RewardItemType.Cells, transform.position);
                break;
            // Neural cell orbs grant nothing and play no sound.
            case RewardItemType.NeuralCells:
                break;
            case RewardItemType.Dna:
                audioEntity.Play("dna");
                // DNA uses the table value with no unlock bonus.
                quantity = GetRewardQuantity("dna");
                AppController.Instance.GetProgressionManager().EarnDNA(quantity);
                runManager.GetActivePlayer().GetParticles().orbPickUp.Play();
                runManager.GetParticleManager().DisplayRewardQuantity(quantity, RewardItemType.Dna, transform.position);
                break;
            case RewardItemType.Virus:
                audioEntity.Play("dna");
                // Outside a boss room, or with no active room, the amount is completed worlds plus
                // one, so 2 after one world; only boss rooms read the virusSample table entry.
                if (WorldManager.Instance.GetActiveRoom() != null)
                {
                    if (WorldManager.Instance.GetActiveRoom().GetRoomType() != RoomType.BOSS)
                        quantity = runManager.GetWorldsCompleted() + 1;
                    else
                        quantity = GetRewardQuantity("virusSample");
                }
                else
                {
                    quantity = runManager.GetWorldsCompleted() + 1;
                }
                AppController.Instance.GetProgressionManager().EarnVirusSamples(quantity);
                runManager.GetActivePlayer().GetParticles().orbPickUp.Play();
                runManager.GetParticleManager().DisplayRewardQuantity(quantity, RewardItemType.Virus, transform.position);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Searches linearly by reward name and returns the entry for the current count of completed
    /// worlds, for example world[0] before any world is completed. An unknown name gives 0, and
    /// each entry needs a value for every reachable count.
    /// </summary>
    private int GetRewardQuantity(string rewardName)
    {
        for (int i = 0; i < quantityData.Count; i++)
        {
            if (rewardName == quantityData[i].reward)
            {
                return quantityData[i].world[runManager.GetWorldsCompleted()];
            }
        }
        return 0;
    }
}
