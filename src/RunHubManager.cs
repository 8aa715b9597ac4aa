/*
 * Builds the run hub's state when the scene starts and offers a randomly chosen item at the robot
 * shop. UpdateRunHub reads the game stage to decide how many world capsules are open. It marks the
 * completed worlds among them, shows the virus-spread object that matches the number of completed
 * worlds, and reveals the final world once that number reaches the open count. The shop appears
 * only after quest 4 is completed. ChooseItemToSale then sets its price and item type before
 * InitShop runs. With dev keys on, holding B forces every open world to completed.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class RunHubManager : MonoBehaviour
{
    /// <summary>
    /// Set only by the switch in UpdateRunHub; a stage outside the four cases leaves it at zero, so
    /// no capsule is enabled.
    /// </summary>
    private int worldsAvailable;

    [Header("WORLDS")]
    [SerializeField] private List<WorldCapsule> worlds;
    [SerializeField] private GameObject finalWorld;

    [Header("VIRUS")]
    [SerializeField] private List<GameObject> virusSpread;

    [Header("NPCS")]
    [SerializeField] private Shop prisionerRobotShop;

    private void Start()
    {
        UpdateRunHub();

        prisionerRobotShop.gameObject.SetActive(AppController.Instance.GetProgressionManager().CheckQuestCompleted(4));

        // activeSelf reflects the SetActive call just above, so the item is chosen only when the
        // quest check passed.
        if(prisionerRobotShop.gameObject.activeSelf)
        {
            RewardItemType chosenItemType = ChooseItemToSale(prisionerRobotShop);
            prisionerRobotShop.InitShop(chosenItemType);
        }
    }

    private void Update()
    {
        // GetKey is true on every frame the key is held, so CompleteWorlds reruns each frame; each
        // rerun sets the same state again.
        if (AppController.Instance.GetDevKeys().DevKeysEnabled() && Input.GetKey(KeyCode.B))
        {
            CompleteWorlds();
        }
    }

    private void UpdateRunHub()
    {
        GameStage gameStage = AppController.Instance.GetProgressionManager().GetGameStage();

        List<World> completedWorlds = RunManager.Instance.GetWorldsCompletedList();
        int numberOfCompletedWorlds = RunManager.Instance.GetWorldsCompleted();

        switch (gameStage)
        {
            case (GameStage.STAGE_ZERO):
                worldsAvailable = 1;
                break;
                 
            case (GameStage.STAGE_ONE):
                worldsAvailable = 3;
                break;
                 
            case (GameStage.STAGE_TWO):
                worldsAvailable = 4;
                break;
                 
            case (GameStage.STAGE_THREE):
                worldsAvailable = 5;
                break;
        }

        // The worlds list must be ordered like the World enum, since capsule index i is treated as
        // world i here and below.
        for(int i=0; i < worldsAvailable; i++)
        {
            worlds[i].EnableWorld();
        }

        foreach(World world in completedWorlds)
        {
            // Completed worlds outside the open range are skipped: with STAGE_ONE (3 open), a
            // completed world whose enum value is 3 is not marked.
            if((int) world < worldsAvailable)
            {
                worlds[(int) world].SetAsCompleted();
            }
        }

        // Indexed by completed count, so entry 0 is the no-worlds-completed state and the list
        // needs at least completed + 1 entries.
        virusSpread[numberOfCompletedWorlds].SetActive(true);

        // Requires an exact match: at STAGE_ZERO, one completed world shows the final world.
        if(numberOfCompletedWorlds == worldsAvailable)
        {
            finalWorld.SetActive(true);
        }
    }

    private void CompleteWorlds()
    {
        for(int i=0; i < worldsAvailable; i++)
        {
            worlds[i].SetAsCompleted();
        }

        // Only the entry at worldsAvailable - 1 is shown and the earlier ones are hidden; entries
        // at or past worldsAvailable are not touched.
        for (int i = 0; i < worldsAvailable; i ++)
        {
            if (i == worldsAvailable - 1)
            {
                virusSpread[i].SetActive(true);
            }
            else
            {
                virusSpread[i].SetActive(false);
            }
        }

        finalWorld.SetActive(true);
    }

    /// <summary>
    /// One roll from 0 to 99 is checked against cumulative bands. With skillSellProb 40,
    /// dnaSellProb 30 and virusSamplesSellProb 20, a roll of 55 gives Dna and 95 falls through to
    /// StatSkill.
    /// </summary>
    private RewardItemType ChooseItemToSale(Shop shop)
    {
        ShopData shopData = AppController.Instance.GetStatsManager().GetGeneralLibrary().shop;

        int salePercentage = Random.Range(0, 100);

        if(salePercentage < shopData.skillSellProb)
        {
            shop.ChangePrice(shopData.skillPrice, false);

            // The second roll splits three ways: 0–32 Deflect, 33–66 Support, 67–99 Damage.
            int skillType = Random.Range(0, 100);

            if(skillType < 33)
            {
                return RewardItemType.DeflectSkill;
            }
            else if(skillType > 66)
            {
                return RewardItemType.DamageSkill;
            }
            else
            {
                return RewardItemType.SupportSkill;
            }
        }
        else if(salePercentage < shopData.skillSellProb + shopData.dnaSellProb)
        {
            shop.ChangePrice(shopData.dnaPrice, false);
            return RewardItemType.Dna;
        }
        else if (salePercentage < shopData.skillSellProb + shopData.dnaSellProb + shopData.virusSamplesSellProb)
        {
            shop.ChangePrice(shopData.virusSamplesPrice, false);
            return RewardItemType.Virus;
        }
        else
        {
            shop.ChangePrice(shopData.statSkillPrice, false);
            return RewardItemType.StatSkill;
        }


    }
}
