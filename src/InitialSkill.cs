/*
 * Shows a set of starting mutation orbs. Awake gathers a RandomRewardOrb from each child, Start
 * spawns as many as the unlocks grant for the current world, and the object hides itself once any
 * reward orb is picked.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class InitialSkill : MonoBehaviour
{
    private List<RandomRewardOrb> orbs = new List<RandomRewardOrb>();

    private void Awake()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            orbs.Add(transform.GetChild(i).GetComponent<RandomRewardOrb>());
        }
        AppController.Instance.GetEventManager().Subscribe<OnRewardItemPicked>(OnRewardItemPicked);
    }

    private void Start()
    {
        int skillsToUnlock = AppController.Instance.GetProgressionManager().GetUnlocks().GetInitialSkillUpgrade(RunManager.Instance.GetCurrentWorld());
        if (skillsToUnlock > 0)
        {
            List<MutationFamily> availableFamilies = new List<MutationFamily> { MutationFamily.Damage, MutationFamily.Deflect, MutationFamily.Support };
            for (int i = 0; i < skillsToUnlock; i++)
            {
                // Each chosen family is removed from the list, so spawned orbs never share a
                // family; more than three orbs, or more orbs than children, would run past the
                // available entries.
                availableFamilies.Remove(orbs[i].ChooseRandomFamilies(availableFamilies));
                orbs[i].SpawnOrb();
            }
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    } 

    private void OnDestroy()
    {
        AppController.Instance.GetEventManager().Unsubscribe<OnRewardItemPicked>(OnRewardItemPicked);
    }

    private void OnRewardItemPicked(OnRewardItemPicked eventData)
    {
        gameObject.SetActive(false);
    }
}
