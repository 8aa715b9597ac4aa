/*
 * Holds one randomly chosen mutation family and reveals the matching orb object;
 * ChooseRandomFamilies must run before SpawnOrb, which reads the stored choice.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class RandomRewardOrb : MonoBehaviour
{
    private MutationFamily randomFamily;
    [SerializeField] private GameObject DamageOrb;
    [SerializeField] private GameObject DeflectOrb;
    [SerializeField] private GameObject SupportOrb;
    public MutationFamily ChooseRandomFamilies(List<MutationFamily> availableFamilies)
    {
        // The integer Range excludes its maximum, so with three families the index is 0, 1 or 2;
        // the list must not be empty.
        return randomFamily = availableFamilies[Random.Range(0, availableFamilies.Count)];
    }
    public void SpawnOrb()
    {
        switch (randomFamily)
        {
            case MutationFamily.Damage:
                DamageOrb.SetActive(true);
                break;
            case MutationFamily.Deflect:
                DeflectOrb.SetActive(true);
                break;
            case MutationFamily.Support:
                SupportOrb.SetActive(true);
                break;
            case MutationFamily.None:
            default:
                break;
        }
    }
}
