/*
 * Asset holding reward data entries, looked up by reward type.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "RewardLibrary", menuName = "Deflector/RewardLibrary", order = 3)]
public class RewardsLibrary : ScriptableObject
{
    public List<RewardData> rewards;

    /// <summary>
    /// Returns the first entry of that type, or RewardData's default when none matches.
    /// </summary>
    public RewardData ReturnReward(RewardItemType rewardType)
    {
        foreach (RewardData reward in rewards)
        {
            if (reward.rewardType == rewardType)
                return reward;
        }
        return default(RewardData);
    }
}
