/*
 * Stocks a shop room. Start collects the Shop stands, and when this room's load event arrives the
 * stands are shuffled and each active one gets an item and a price, the first of them always
 * health. One stocked stand may then get the unlocked discount. RefreshShops restocks only unsold
 * stands, and unloading clears every item.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

public class ShopController : RoomController {
    [SerializeField]
    private GameObject shopRoot;

    private List<Shop> shops;

    protected override void Awake() {
        base.Awake();

        roomType = RoomType.SHOP;
        shops = new List<Shop>();
    }

    protected override void Start() {
        base.Start();
        // GetComponentsInChildren skips inactive children by default, so only stands active at
        // Start are collected. The list itself was created in Awake.
        var shopsFound = shopRoot.GetComponentsInChildren<Shop>();
        for (int i = 0; i < shopsFound.Length; i++)
            shops.Add(shopsFound[i]);
    }

    public override void Create(int difficulty) {
        base.Create(difficulty);
        eventBus.Subscribe<OnRoomLoaded>(OnRoomLoaded);
    }

    private void OnRoomLoaded(OnRoomLoaded eventData) {
        if (eventData.Room == this) {
            ShuffleItems(shops, true);
        }
    }

    public void ShuffleItems(List<Shop> shopsToShuffle, bool forceHealth) {
        shopsToShuffle.Shuffle();
        // Only the first active stand after the shuffle gets the forced health item; the flag is
        // cleared once it has been used.
        var localForceHealth = forceHealth;

        for (int a = 0; a < shopsToShuffle.Count; a++) {
            if (shopsToShuffle[a].gameObject.activeSelf) {
                var item = ChooseItemToSale(shopsToShuffle[a], localForceHealth);
                localForceHealth = false;
                shopsToShuffle[a].InitShop(item);
            }
        }

        var discount = AppController.Instance.GetProgressionManager().GetUnlocks().GetShopDiscount();
        // The discount goes to a random stand among those just stocked.
        var stocked = shopsToShuffle.FindAll(s => s.gameObject.activeSelf);
        if (discount > 0 && stocked.Count > 0)
            stocked[UnityEngine.Random.Range(0, stocked.Count)].DiscountPrice(discount);
    }

    private RewardItemType ChooseItemToSale(Shop shop, bool forceHealth) {
        var shopInfo = AppController.Instance.GetStatsManager().GetGeneralLibrary().shop;
        // The roll runs from 0 to 99. For example, with skill 40, dna 30 and virus 20, a roll of
        // 55 gives DNA, 85 gives Virus and 95 falls through to StatSkill.
        var randomItem = Random.Range(0, 100);

        if (forceHealth) {
            shop.ChangePrice(shopInfo.healthPrice, false);
            return RewardItemType.Health;
        }

        if (randomItem < shopInfo.skillSellProb) {
            shop.ChangePrice(shopInfo.skillPrice, false);
            var skillIndex = Random.Range(0, 100);
            // Skill split: rolls 0 to 32 give deflect, 67 to 99 give damage, and 33 to 66 give
            // support.
            if (skillIndex < 33)
                return RewardItemType.DeflectSkill;
            else if (skillIndex > 66)
                return RewardItemType.DamageSkill;
            else
                return RewardItemType.SupportSkill;

        } else if (randomItem < (shopInfo.skillSellProb + shopInfo.dnaSellProb)) {
            shop.ChangePrice(shopInfo.dnaPrice, false);
            return RewardItemType.Dna;

        } else if (randomItem < (shopInfo.skillSellProb + shopInfo.dnaSellProb + shopInfo.virusSamplesSellProb)) {
            shop.ChangePrice(shopInfo.virusSamplesPrice, false);
            return RewardItemType.Virus;

        } else {
            shop.ChangePrice(shopInfo.statSkillPrice, false);
            return RewardItemType.StatSkill;
        }
    }

    private void DeleteShopItems() {
        for (int i = 0; i < shops.Count; i++)
            shops[i].DeleteItem();
    }

    public void RefreshShops() {
        bool forceHealth = false;
        var shopsToPop = new List<Shop>();

        for (int i = 0; i < shops.Count; i++) {
            // Bought stands keep their item. Each unsold stand is emptied and restocked, and if
            // any unsold stand held health, the restock forces health again on the first active
            // stand.
            if (!shops[i].IsItemBought()) {
                if (shops[i].GetItemType() == RewardItemType.Health)
                    forceHealth = true;

                shops[i].DeleteItem();
                shopsToPop.Add(shops[i]);
            }
        }
        ShuffleItems(shopsToPop, forceHealth);
    }

    public List<Shop> GetActiveShops() {
        var activeShops = new List<Shop>();

        for (int i = 0; i < shops.Count; i++)
            if (shops[i].gameObject.activeSelf)
                activeShops.Add(shops[i]);

        return activeShops;
    }

    protected override void OnRoomUnloaded(OnRoomUnloaded eventData) {
        // Every stand is emptied, bought or not, before the base removes its subscriptions.
        DeleteShopItems();
        base.OnRoomUnloaded(eventData);
        eventBus.Unsubscribe<OnRoomLoaded>(OnRoomLoaded);
    }
}
