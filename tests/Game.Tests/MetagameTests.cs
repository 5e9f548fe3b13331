using System;
using System.Collections.Generic;
using System.Reflection;
using Prime31;
using Rendavio;
using Rendavio.Online;
using Rendavio.Online.OMS;
using UnityEngine;
using WelroLor;
using Xunit;
using static Game.Tests.GameSceneBuilder;

namespace Game.Tests
{
    /// <summary>
    /// Metagame jobs: gear, drops, rewards, shop, quests, profile.
    /// </summary>
    public partial class MetagameTests
    {
        // ---- the scene's part ----

        static Gear NewGear(GearType type, byte rankMax = 3, byte affixMax = 1, GearElement element = GearElement.Neutral, byte rank = 0, ushort upgrade = 0)
        {
            Gear gear = GearGenerator.GenerateNewGear(0.5f, rankMax, affixMax, type, "stuff-" + type.ToString().ToLowerInvariant() + "-neutral-1", element);
            gear.RankLevel = rank;
            gear.UpgradeLevel = upgrade;
            gear.UpdateGearScores();
            return gear;
        }

        static MenuSceneBuilder BuildMenu(Action<MenuSceneBuilder> setup = null)
        {
            OnlineMainProcess.Instance.IsOnline = false;
            return MenuSceneBuilder.Build(b =>
            {
                // The drop opening screen's card slots (a grid of six) and the gacha's reward source.
                MightyDropOpening opening = Shared<MightyDropOpening>(b);
                GameObject grid = MenuSceneBuilder.Child(opening.gameObject, "CardGrid");
                grid.AddComponent<UnityEngine.UI.GridLayoutGroup>();
                opening.CardSlots = new Transform[6];
                for (int i = 0; i < opening.CardSlots.Length; i++)
                {
                    opening.CardSlots[i] = MenuSceneBuilder.Child(grid, "Slot" + i).transform;
                }
                opening.MightyCardPrefab = b.CardPrefab;
                Set(b.Menu.GachaManager, "m_rewardSource", UnityEngine.Resources.Load<RewardSource>("Data/RewardSources/Gacha"));
                if (setup != null)
                {
                    setup(b);
                }
            });
        }

        static T Shared<T>(MenuSceneBuilder b)
        {
            return (T)Get<Dictionary<Type, object>>(b, "m_shared")[typeof(T)];
        }

        static ShopPackPrice[] Prices(ShopPackCurrency currency, float amount)
        {
            return new[] { new ShopPackPrice { Currency = currency, Amount = amount } };
        }

        static GachaData Gacha(string table)
        {
            GachaData data = ScriptableObject.CreateInstance<GachaData>();
            data.DropDefinitions = new[] { new MightyDropDefinition { DropTableName = table } };
            return data;
        }

        static bool RunUntil(Func<bool> done, double seconds = 10)
        {
            return RunUntilInRealTime(done, seconds);
        }

        /// <summary>
        /// Scene 0's online side for Houston calls: the async manager's updater (dropped by the engine
        /// reset) and the mobile service configured from the server stand-in.
        /// </summary>
        internal static OnlineMobileService ConnectHouston(GameServer.Server server)
        {
            OnlineConfiguration.ServerBaseUrl = server.BaseUrl;
            Type type = typeof(OnlineMobileService).Assembly.GetType("Rendavio.Online.AsyncManager");
            object manager = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
            FieldInfo updater = type.GetField("m_singleton", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if ((GameObject)updater.GetValue(manager) == null)
            {
                GameObject go = new GameObject("AsyncManager");
                UnityEngine.Object.DontDestroyOnLoad(go);
                updater.SetValue(manager, go);
                type.GetMethod("RegisterUpdateable").Invoke(manager, new[] { manager });
            }
            FieldInfo instance = typeof(ManualSingleton<OnlineMobileService>).GetField("m_instance", BindingFlags.Static | BindingFlags.NonPublic);
            OnlineMobileService oms = (OnlineMobileService)instance.GetValue(null) ?? new OnlineMobileService();
            Async config = oms.InitConfiguration(new Dictionary<string, string> { { "product", "welrolor" }, { "portal", "Google" }, { "version", "0.0.2" } });
            Assert.True(RunUntil(() => config.Triggered) && !config.IsFailed, "Houston configuration failed");
            return oms;
        }

        // ---- jobs ----

        [Fact]
        public void M1_upgrade_gear_pays_soft_currency_and_raises_scores()
        {
            TestScene.Reset();
            MightyPlayerProfile profile = CreateGlobalData().PlayerProfile;
            Gear gear = NewGear(GearType.Helmet);
            profile.Stash.AddStuffToStash(gear);
            profile.Resources.AddCurrency(MightyCurrencyType.Soft, 1000);
            float metascore = gear.Metascore;
            float hp = gear.Stats.HP;
            uint cost = GearSystemData.ComputeUpgradeCost(gear);

            Assert.Equal(MightyPlayerProfile.CanUpgradeGearError.None, profile.CanUpgradeGear(gear));
            profile.UpgradeGear(gear);

            Assert.Equal(1, gear.UpgradeLevel);
            Assert.Equal(500u + 1000u - cost, profile.Resources.SoftCurrency);
            Assert.True(gear.Metascore > metascore);
            Assert.True(gear.Stats.HP > hp);
        }

        [Fact]
        public void M2_rank_up_spends_currency_and_recipe_materials()
        {
            TestScene.Reset();
            MightyPlayerProfile profile = CreateGlobalData().PlayerProfile;
            Gear gear = NewGear(GearType.Chest, rankMax: 3, element: GearElement.Fire, upgrade: GearSystemData.GetMaxUpgrade(0));
            profile.Stash.AddStuffToStash(gear);
            float metascore = gear.Metascore;
            // Its full potential, at its top rank, outscores it.
            Assert.True(gear.ComputeFullPotential() > metascore);
            MightyResourcesPack debts = new MightyResourcesPack();
            Assert.Equal(MightyPlayerProfile.CanRankUpGearError.NotEnoughResources, profile.CanRankUpGear(gear, ref debts));
            // Fire rank 1 recipe: 2 B_1 (Fire), 1 C_1 (Universal).
            Assert.Equal(2u, debts.Materials[(int)MaterialType.B_1, (int)MaterialElement.Fire]);

            profile.Resources.AddCurrency(MightyCurrencyType.Soft, 5000);
            profile.Resources.AddResources(debts);
            profile.Resources.Materials[(int)MaterialType.B_1, (int)MaterialElement.Fire] += 1;
            uint cost = GearSystemData.ComputeUpgradeCost(gear);
            Assert.Equal(MightyPlayerProfile.CanRankUpGearError.None, profile.CanRankUpGear(gear, ref debts));
            profile.RankUpGear(gear);

            Assert.Equal(1, gear.RankLevel);
            Assert.Equal(0, gear.UpgradeLevel);
            Assert.Equal(500u + 5000u + debts.SoftCurrency - cost, profile.Resources.SoftCurrency);
            Assert.Equal(1u, profile.Resources.Materials[(int)MaterialType.B_1, (int)MaterialElement.Fire]);
            Assert.Equal(0u, profile.Resources.Materials[(int)MaterialType.C_1, (int)MaterialElement.Universal]);
            Assert.True(gear.Metascore > metascore);
        }

        [Fact]
        public void M3_fuse_points_raise_affix_level_and_carry_over()
        {
            TestScene.Reset();
            CreateGlobalData();
            Gear gear = NewGear(GearType.Boots, rankMax: 3, affixMax: 3);

            // Requirements for affix max 3: 60, 120, 180; conversion row (rank 0, max 3, affix 0) = 15.
            Assert.Equal(15, Singleton<GearSystemData>.Instance.GetFusePoints(gear));
            Assert.True(gear.AddFusePoints(70));
            Assert.Equal(1, gear.AffixLevel);
            Assert.Equal(10, gear.FusePoints);
            Assert.False(gear.AddFusePoints(50));
            Assert.Equal(60, gear.FusePoints);
            Assert.True(gear.AddFusePoints(1000));
            Assert.Equal(3, gear.AffixLevel);
            Assert.False(gear.CanUpgradeQuality());
            Assert.Throws<Exception>(() => gear.AddFusePoints(1));
        }

        [Fact]
        public void M4_recycle_gear_leaves_stash_and_credits_rolled_coins_and_materials()
        {
            TestScene.Reset();
            MightyPlayerProfile profile = CreateGlobalData().PlayerProfile;
            Gear gear = NewGear(GearType.Pants, element: GearElement.Fire, rank: 1);
            Gear equipped = NewGear(GearType.Boots);
            profile.Stash.AddStuffToStash(gear);
            profile.Stash.AddStuffToStash(equipped);
            profile.Stash.EquipStuff(equipped);
            RecycleDropManager recycling = new RecycleDropManager();

            // What GearSellPopupUI.OnYesTapped does.
            GearRecycleResults results = new GearRecycleResults();
            recycling.ComputeRecycleResults(gear, ref results);
            profile.RecycleGear(gear, results);

            Assert.DoesNotContain(gear, profile.Stash.StashedGear);
            // Recycle_Coins_1 rolls 100 or 200 soft currency (on the default 500); Recycle_Materials_Fire one material.
            Assert.Contains(profile.Resources.SoftCurrency, new uint[] { 600, 700 });
            uint materials = profile.Resources.Materials[(int)MaterialType.B_1, (int)MaterialElement.Fire]
                + profile.Resources.Materials[(int)MaterialType.B_2, (int)MaterialElement.Fire]
                + profile.Resources.Materials[(int)MaterialType.C_1, (int)MaterialElement.Universal];
            Assert.Equal(1u, materials);

            Assert.False(profile.CanRecycleGear(equipped));
            Assert.Throws<Exception>(() => profile.RecycleGear(equipped, new GearRecycleResults()));
        }

        [Fact]
        public void M5_equip_and_optimize_pick_best_per_slot_and_hands()
        {
            TestScene.Reset();
            MightyPlayerStash stash = CreateGlobalData().PlayerProfile.Stash;
            Gear weakHelmet = NewGear(GearType.Helmet);
            Gear strongHelmet = NewGear(GearType.Helmet, upgrade: 4);
            Gear sword = NewGear(GearType.OneHandSword, upgrade: 2);
            Gear shield = NewGear(GearType.Shield, upgrade: 2);
            Gear hammer = NewGear(GearType.TwoHandsHammer);
            foreach (Gear g in new[] { weakHelmet, strongHelmet, sword, shield, hammer })
            {
                stash.AddStuffToStash(g);
            }

            stash.EquipStuff(weakHelmet);
            stash.EquipStuff(hammer);
            Assert.Same(weakHelmet, stash.GetEquippedGear(GearSlot.Helmet));
            Assert.True(strongHelmet.CompareMetascoreToEquipped() > 0);
            Assert.True(stash.HasAnyBetterUnequippedGear());

            Assert.True(stash.OptimizeEquipedStuff());
            Assert.Same(strongHelmet, stash.GetEquippedGear(GearSlot.Helmet));
            Assert.Same(sword, stash.GetEquippedGear(GearSlot.MainHand));
            Assert.Same(shield, stash.GetEquippedGear(GearSlot.OffHand));
            Assert.False(weakHelmet.IsEquipped);
            Assert.False(stash.HasAnyBetterUnequippedGear());
        }

        [Fact]
        public void M5_optimize_swaps_a_two_hander_for_a_better_shield_without_a_one_hander()
        {
            TestScene.Reset();
            MightyPlayerStash stash = CreateGlobalData().PlayerProfile.Stash;
            Gear hammer = NewGear(GearType.TwoHandsHammer);
            Gear shield = NewGear(GearType.Shield, upgrade: 4);
            stash.AddStuffToStash(hammer);
            stash.AddStuffToStash(shield);
            stash.EquipStuff(hammer);
            Assert.True(shield.Metascore > hammer.Metascore);

            Assert.True(stash.OptimizeEquipedStuff());
            Assert.Same(shield, stash.GetEquippedGear(GearSlot.OffHand));
        }

        /// <summary>The object a level's last tracked enemy is, for the level-complete drop.</summary>
        sealed class Tracked : ITrackedObject
        {
            private readonly Transform m_transform;

            public Tracked(Transform transform)
            {
                m_transform = transform;
            }

            public Transform GetLinkedTransform()
            {
                return m_transform;
            }

            public float GetTrackedProgression()
            {
                return 1f;
            }

            public void OnSpawnedBySpawnerWave(MightySpawnerWave wave)
            {
            }
        }

        [Fact]
        public void M6_quest_tables_rolled_distributed_and_collected_into_the_reward_pack()
        {
            GameSceneBuilder b = GameSceneBuilder.Create();
            QuestData quest = b.GlobalData.CurrentLevelDesc.Quest;
            quest.DifficultiesData[0] = new QuestDifficultyData
            {
                DropDefinitions = new[] { new MightyDropDefinition { DropTableName = "Quest_Arena_Coins" }, new MightyDropDefinition { DropTableName = "Quest_Arena_Loot" } },
                BestGearDrops = new[] { "Gear_Helmet_SR_1_QU_0_Neutral" },
                BestMaterialDrops = new[] { "Materials_B_2_Neutral", "Materials_B_1_Neutral" },
            };
            // As MightyLevel does: the level's tables are its quest's.
            b.LevelPrefab.GetComponent<EmptyMightyLevel>().DropDefinitions = quest.GetDropDefinitions(StoryCastleDifficulty.NORMAL);
            b.Equip(GearType.OneHandSword, "stuff-onehandsword-neutral-1");
            b.Start();

            StoryDropManager drops = (StoryDropManager)WelroLorSystem.Instance.DropManager;
            List<Drop> gear = drops.UndistributedDrops[(int)DropType.Gear];
            List<Drop> materials = drops.UndistributedDrops[(int)DropType.Material];
            uint coins = 0;
            foreach (CurrencyDrop coin in drops.UndistributedDrops[(int)DropType.Coins])
            {
                coins += coin.Quantity;
            }
            // Quest_Arena_Loot draws Quest_Arena_Items three times: helmets and pairs of B_1 (regrouped).
            uint materialCount = 0;
            foreach (MaterialDrop material in materials)
            {
                materialCount += material.Quantity;
            }
            Assert.Equal(3u, (uint)gear.Count + materialCount / 2);
            Assert.Equal(200u, coins);
            // Rarity by the quest's best drops: the helmet is first of one (Common), B_1 second of two (Common).
            Assert.All(gear, g => Assert.Equal(DropRarity.Common, g.DropRarity));
            Assert.All(materials, m => Assert.Equal(DropRarity.Common, m.DropRarity));

            // This arena has no enemy or chest: every drop waits in the best pack, dropped at the level's end.
            DropsPack best = drops.DropDistributor.BestDropsPack;
            Assert.Equal(gear.Count + materials.Count + drops.UndistributedDrops[(int)DropType.Coins].Count, best.Drops.Count);
            Assert.Equal(0, new DropSource().GetDropCount());
            drops.OnLevelComplete(new Tracked(b.Player.transform));
            Assert.Empty(best.Drops);

            StoryRewardPack reward = WelroLorSystem.Instance.RewardPack;
            Assert.True(RunUntil(() => reward.Resources.SoftCurrency == 200 && reward.GearDrops.Count == gear.Count));
            Assert.Equal(materials.Count, reward.MaterialDrops.Count);
            // The floor intro came after the fade (its tracking reads the main-hand weapon) without a script error.
            Assert.True(RunUntil(() => !ControlManager.Instance.Lock), "" + PlayerLoop.LastException);
            Assert.True(PlayerLoop.ExceptionCount == 0, "" + PlayerLoop.LastException);
        }

        [Fact]
        public void M7_heal_potion_drops_within_its_cap_and_heals_its_collector()
        {
            GameSceneBuilder b = GameSceneBuilder.Create();
            // The level's potion distributor: one potion per enemy, two a floor; the potion heals a quarter.
            GameObject potion = b.Prefab("HealPotion", typeof(EffectiveCollectible));
            GameObject mesh = GameSceneBuilder.Child(potion, "Mesh", typeof(MeshFilter), typeof(Animation));
            mesh.GetComponent<Animation>().AddClip(new AnimationClip { length = 1f }, "CollectibleDroping");
            Set(potion.GetComponent<EffectiveCollectible>(), "m_mesh", mesh);
            Set(potion.GetComponent<EffectiveCollectible>(), "m_contentsRoot", GameSceneBuilder.Child(potion, "Contents").transform);
            HealEffect heal = ScriptableObject.CreateInstance<HealEffect>();
            heal.m_HealParametersType = HealParametersType.Relative;
            heal.m_HealParametersValue = 0.25f;
            Set(potion.GetComponent<EffectiveCollectible>(), "m_ActionData", GameSceneBuilder.Action(GameSceneBuilder.TargetForm(TargetTypes.Self), heal));
            potion.GetComponent<EffectiveCollectible>().m_AutoCollectThresholdTimer = 0.2f;
            HealPotionDistributor distributor = ScriptableObject.CreateInstance<HealPotionDistributor>();
            distributor.m_CollectiblePoolPrefab = potion;
            distributor.m_HealPotionCountPerFloor = 2;
            CollectibleDistributorData data = ScriptableObject.CreateInstance<CollectibleDistributorData>();
            data.m_CollectibleDistributor = distributor;
            Set(b.LevelPrefab.GetComponent<EmptyMightyLevel>(), "m_collectibleDistributorsData", new List<CollectibleDistributorData> { data });
            Gear chest = NewGear(GearType.Chest);
            b.Profile.Stash.AddStuffToStash(chest);
            b.Profile.Stash.EquipStuff(chest);
            b.Equip(GearType.OneHandSword, "stuff-onehandsword-neutral-1");
            b.Start();
            CollectibleManager collectibles = WelroLorSystem.Instance.CollectibleManager;
            GameCharacter player = b.Player;
            float maxHP = player.BaseStats.HP;
            player.CurrentStats.HP = maxHP / 2;

            Assert.Equal(0, collectibles.EvaluateDropCount(GameplayElementType.Chest));
            Assert.Equal(1, collectibles.EvaluateDropCount(GameplayElementType.Enemy));
            List<Vector3> destinations = new List<Vector3> { player.transform.position + Vector3.forward };
            collectibles.Drop(GameplayElementType.Enemy, player.transform.position + Vector3.right * 2f, ref destinations);
            Assert.Empty(destinations);

            Assert.True(RunUntil(() => player.CurrentStats.HP > maxHP / 2));
            Assert.Equal(maxHP * 0.75f, player.CurrentStats.HP, 1);
            // The second potion reaches the floor's cap.
            destinations.Add(Vector3.zero);
            collectibles.Drop(GameplayElementType.Enemy, Vector3.zero, ref destinations);
            Assert.Equal(0, collectibles.EvaluateDropCount(GameplayElementType.Enemy));
            Assert.True(RunUntil(() => !ControlManager.Instance.Lock), "" + PlayerLoop.LastException);
            Assert.True(PlayerLoop.ExceptionCount == 0, "" + PlayerLoop.LastException);
        }

        [Fact]
        public void M9_drop_opening_credits_the_oldest_pack_and_saves()
        {
            string dataPath = TestScene.Reset();
            RewardPack first = new RewardPack();
            first.Initialize("reward-source-dungeon");
            first.GatherDrop(new GearDrop(GearType.Shoulder, 2, 1, GearElement.Nature, DropRarity.Rare));
            first.GatherDrop(new MaterialDrop(3, MaterialType.B_2, MaterialElement.Nature, DropRarity.Common));
            first.GatherDrop(new MaterialDrop(2, MaterialType.B_2, MaterialElement.Nature, DropRarity.Common));
            first.GatherDrop(new CurrencyDrop(120, MightyCurrencyType.Soft, DropRarity.Common));
            first.GatherDrop(new CurrencyDrop(4, MightyCurrencyType.Hard, DropRarity.Common));
            first.GatherDrop(new CurrencyDrop(40, MightyCurrencyType.Experience, DropRarity.Common));
            // More cards than the six slots: the drops past them are credited without a card.
            for (int i = 0; i < 3; i++)
                first.GatherDrop(new GearDrop(GearType.Helmet, 2, 1, GearElement.Ice, DropRarity.Rare));
            RewardPack second = new RewardPack();
            second.Initialize("reward-source-dungeon");
            second.GatherDrop(new CurrencyDrop(999, MightyCurrencyType.Soft, DropRarity.Common));
            uint soft = 0;
            uint hard = 0;
            int ice = 0;
            MenuSceneBuilder scene = BuildMenu(b =>
            {
                ice = b.Profile.Stash.StashedGear.FindAll(g => g.Element == GearElement.Ice).Count;
                soft = b.Profile.Resources.SoftCurrency;
                hard = b.Profile.Resources.HardCurrency;
                b.Profile.RewardPacks.Add(first);
                b.Profile.RewardPacks.Add(second);
            });
            MightyPlayerProfile profile = scene.Profile;

            Assert.True(PlayerLoop.ExceptionCount == 0, "" + PlayerLoop.LastException);
            Assert.Same(second, Assert.Single(profile.RewardPacks));
            Gear gear = Assert.Single(profile.Stash.StashedGear.FindAll(g => g.Element == GearElement.Nature));
            Assert.Equal(GearType.Shoulder, gear.EquipmentType);
            Assert.Equal(3 + ice, profile.Stash.StashedGear.FindAll(g => g.Element == GearElement.Ice).Count);
            Assert.Equal(5u, profile.Resources.Materials[(int)MaterialType.B_2, (int)MaterialElement.Nature]);
            Assert.Equal(soft + 120, profile.Resources.SoftCurrency);
            Assert.Equal(hard + 4, profile.Resources.HardCurrency);
            Assert.Equal(40u, profile.Experience.CurrentExperience);
            Assert.True(first.IsEmpty);
            Assert.False(profile.IsDirty);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(dataPath, "PlayerProfile.sav")));
        }

        [Fact]
        public void M10_gacha_pack_paid_opened_and_timed_pack_waits()
        {
            TestScene.Reset();
            MenuSceneBuilder scene = BuildMenu();
            MightyPlayerProfile profile = scene.Profile;
            MenuShop shop = Shared<MenuShop>(scene);
            profile.Resources.AddCurrency(MightyCurrencyType.Hard, 100);
            uint hard = profile.Resources.HardCurrency;
            int gearCount = profile.Stash.StashCount;

            GachaShopPack pack = ScriptableObject.CreateInstance<GachaShopPack>();
            pack.m_prices = Prices(ShopPackCurrency.HC, 10);
            pack.GachaData = Gacha("Gacha_Standard");
            pack.MultiplePrices = Prices(ShopPackCurrency.HC, 25);
            pack.MultipleGachaData = Gacha("Gacha_Multiple");
            shop.OnBuyPack(pack);
            Assert.Equal(hard - 10, profile.Resources.HardCurrency);
            Assert.Equal(gearCount + 1, profile.Stash.StashCount);
            Assert.Empty(profile.RewardPacks);

            shop.OnBuyMultiplePack(pack);
            Assert.Equal(hard - 35, profile.Resources.HardCurrency);
            Assert.Equal(gearCount + 4, profile.Stash.StashCount);

            // A timed free pack: open now, then it waits HoursToWait.
            GachaShopPack timed = ScriptableObject.CreateInstance<GachaShopPack>();
            timed.m_prices = Prices(ShopPackCurrency.SC, 0);
            timed.GachaData = Gacha("Gacha_Standard");
            timed.HoursToWait = 24;
            Assert.Equal(TimeSpan.Zero, timed.GetTimeSpan());
            shop.OnBuyPack(timed);
            Assert.Equal(gearCount + 5, profile.Stash.StashCount);
            Assert.True(timed.GetTimeSpan() > TimeSpan.FromHours(23));
        }

        [Fact]
        public void M11_shop_pack_paid_with_currency_or_refused()
        {
            TestScene.Reset();
            MenuSceneBuilder scene = BuildMenu();
            MightyPlayerProfile profile = scene.Profile;
            MenuShop shop = Shared<MenuShop>(scene);
            ProgressionReward reward = ScriptableObject.CreateInstance<ProgressionReward>();
            reward.m_rewardType = ProgressionReward.RewardType.SoftCurrency;
            reward.m_numberValue = 500;
            CommonShopPack pack = ScriptableObject.CreateInstance<CommonShopPack>();
            pack.m_shopSku = "pack.gold.once";
            pack.m_isOneTime = true;
            pack.m_rewardList.Add(reward);
            // The first price the player can afford is paid: not 1000 hard, but 30 hard.
            pack.m_prices = new[] { new ShopPackPrice { Currency = ShopPackCurrency.HC, Amount = 1000 }, new ShopPackPrice { Currency = ShopPackCurrency.HC, Amount = 30 } };
            uint hard = profile.Resources.HardCurrency;
            uint soft = profile.Resources.SoftCurrency;

            profile.Resources.SpendCurrency(MightyCurrencyType.Hard, hard);
            shop.OnBuyPack(pack);
            Assert.Equal(soft, profile.Resources.SoftCurrency);
            Assert.True(pack.IsPackAvailable());

            profile.Resources.AddCurrency(MightyCurrencyType.Hard, 40);
            shop.OnBuyPack(pack);
            Assert.Equal(10u, profile.Resources.HardCurrency);
            Assert.Equal(soft + 500, profile.Resources.SoftCurrency);
            Assert.Equal(1, MightyGlobalData.Instance.ShopManager.GetNumberOfPurchase("pack.gold.once"));
            Assert.False(pack.IsPackAvailable());
        }

        [Fact]
        public void M12_iap_pack_granted_only_on_a_paid_answer_and_receipt_checked_by_houston()
        {
            GoogleIAB.TestReset();
            // The store sells the first pack only.
            GoogleIAB.AddStoreProduct("pack.gems.50", "1,09 €", "EUR");
            TestScene.Reset();
            GameServer.Server server = new GameServer.Server();
            server.Start(0);
            try
            {
                ConnectHouston(server);
                ProgressionReward reward = ScriptableObject.CreateInstance<ProgressionReward>();
                reward.m_rewardType = ProgressionReward.RewardType.HardCurrency;
                reward.m_numberValue = 50;
                CommonShopPack pack = ScriptableObject.CreateInstance<CommonShopPack>();
                pack.m_shopSku = "pack.gems.50";
                pack.m_rewardList.Add(reward);
                pack.m_prices = Prices(ShopPackCurrency.IAP, 0.99f);
                CommonShopPack unsold = ScriptableObject.CreateInstance<CommonShopPack>();
                unsold.m_shopSku = "pack.gems.500";
                unsold.m_prices = Prices(ShopPackCurrency.IAP, 4.99f);
                MightyGlobalData data = CreateGlobalData(iapPacks: new List<ShopPack> { pack, unsold });
                ShopManager shop = data.ShopManager;
                MightyResourcesPack resources = data.PlayerProfile.Resources;
                // Billing set up and the store's products listed with the store's own price.
                Assert.True(RunUntil(() => shop.GetStoreIAP("pack.gems.50") != null));
                Assert.Equal("1,09 €", shop.GetStoreIAP("pack.gems.50").FormatedPrice);
                Assert.Equal("EUR", shop.GetStoreIAP("pack.gems.50").CurrencyCode);
                Assert.Null(shop.GetStoreIAP("pack.gems.500"));
                GooglePurchase bought = null;
                Action<GooglePurchase> capture = purchase => bought = purchase;
                GoogleIABManager.purchaseSucceededEvent += capture;

                // The billing stand-in answers unpaid: nothing is granted.
                shop.BuyThroughIAP(pack);
                RunUntil(() => false, 0.2);
                Assert.Equal(20u, resources.HardCurrency);
                Assert.False(shop.HasBeenPurchased("pack.gems.50"));

                // Paid: the pack is granted, then Houston accepts the receipt.
                GoogleIAB.TestPaidAnswer = true;
                shop.BuyThroughIAP(pack);
                Assert.True(RunUntil(() => resources.HardCurrency == 70));
                Assert.True(shop.HasBeenPurchased("pack.gems.50"));
                RunUntil(() => false, 1);
                Assert.True(shop.IsAuthorized);

                // The same receipt again: Houston answers -17 and IAP purchases stop.
                FieldInfo succeeded = typeof(GoogleIABManager).GetField("purchaseSucceededEvent", BindingFlags.Static | BindingFlags.NonPublic);
                ((Action<GooglePurchase>)succeeded.GetValue(null)).Invoke(bought);
                Assert.True(RunUntil(() => !shop.IsAuthorized));
                uint hard = resources.HardCurrency;
                shop.BuyThroughIAP(pack);
                RunUntil(() => false, 0.2);
                Assert.Equal(hard, resources.HardCurrency);
            }
            finally
            {
                GoogleIAB.TestReset();
                server.Stop();
            }
        }

        [Fact]
        public void M13_daily_quests_refill_progress_and_pay_once()
        {
            TestScene.Reset();
            MenuSceneBuilder scene = BuildMenu();
            ProgressionMonitor monitor = MightyGlobalData.Instance.ProgressionMonitor;
            MightyPlayerProfile profile = scene.Profile;

            // GlobalData/DailyQuests holds three descriptors: all three are today's dailies.
            Assert.Equal(3, monitor.CurrentDailyQuests.Count);
            Assert.True(monitor.GetTimeSpan() > TimeSpan.Zero);
            ProgressionObjective levelUps = (ProgressionObjective)monitor.CurrentDailyQuests.Find(w => ((ProgressionObjective)w).QuestGUID == "daily-LevelUpItems");
            Gear gear = NewGear(GearType.Helmet);
            profile.Stash.AddStuffToStash(gear);
            profile.Resources.AddCurrency(MightyCurrencyType.Soft, 1000);
            profile.UpgradeGear(gear);
            Assert.False(levelUps.IsComplete());
            profile.UpgradeGear(gear);
            Assert.True(levelUps.IsComplete());

            uint soft = profile.Resources.SoftCurrency;
            monitor.CompleteDailyQuest(levelUps);
            Assert.Equal(soft + 100, profile.Resources.SoftCurrency);
            monitor.CompleteDailyQuest(levelUps);
            Assert.Equal(soft + 100, profile.Resources.SoftCurrency);
            Assert.Equal(2, monitor.CurrentDailyQuests.Count);
        }

        [Fact]
        public void M13_reach_castle_daily_watches_its_castle()
        {
            TestScene.Reset();
            MightyPlayerProfile profile = CreateGlobalData().PlayerProfile;
            CastleData castle = ScriptableObject.CreateInstance<CastleData>();
            castle.Guid = "castle-daily";
            CastleData other = ScriptableObject.CreateInstance<CastleData>();
            other.Guid = "castle-other";
            DailyQuestDescriptor descriptor = ScriptableObject.CreateInstance<DailyQuestDescriptor>();
            descriptor.m_questType = ImplementedWatcher.UnlockSpecifiqueCastle;
            descriptor.m_ScriptableParameter = castle;
            ProgressionObjective objective = descriptor.InstaciateQuest();
            MightyGlobalData.Instance.ProgressionMonitor.AddWatcher(objective);

            profile.UnlockStoryCastle(other);
            Assert.False(objective.IsComplete());
            // A restart keeps the castle that the saved objective waits for.
            SaveManager.Instance.Save(MightyGlobalData.Instance.ProgressionMonitor, true);
            PlayerLoop.Reset();
            profile = CreateGlobalData().PlayerProfile;
            objective = (ProgressionObjective)MightyGlobalData.Instance.ProgressionMonitor.ActiveWatcher.Find(w => w is Reache_Castle_Objective);
            profile.UnlockStoryCastle(castle);
            Assert.True(objective.IsComplete());
        }

        static StoryObjective Objective(StoryTrackedValueType value, StoryComparator comparator, float target, string rewardId, uint amount)
        {
            StoryObjective objective = ScriptableObject.CreateInstance<StoryObjective>();
            objective.m_conditionFactories.Add(new ConditionFactory { m_condition = ConditionFactory.StoryCondition.ValueChecker, m_trackedValueType = value, m_comparator = comparator, m_targetValue = target });
            ObjectiveRewardDescription reward = new ObjectiveRewardDescription { QuestID = "quest-arena", Difficulty = 1 };
            reward.ObjectiveRewards.Add(new SerializedDrop { ID = rewardId, Amount = amount });
            objective.m_objectiveRewardDescriptions = new[] { reward };
            return objective;
        }

        [Fact]
        public void M14_met_story_objectives_reward_once_and_are_marked()
        {
            GameSceneBuilder b = GameSceneBuilder.Create();
            // The level's three objective slots: finish the dungeon, (none), kill five enemies.
            EmptyMightyLevel level = b.LevelPrefab.GetComponent<EmptyMightyLevel>();
            Set(level, "m_castleId", "castle-arena");
            Set(level, "m_questId", "quest-arena");
            level.LevelObjectives.Add(Objective(StoryTrackedValueType.DungeonFinished, StoryComparator.SuperiorEqual, 1, "HC", 5));
            level.LevelObjectives.Add(null);
            level.LevelObjectives.Add(Objective(StoryTrackedValueType.EnemiesKilled, StoryComparator.SuperiorEqual, 5, "SC", 300));
            b.Profile.UnlockStoryCastle(b.GlobalData.CurrentLevelDesc.CastleData);
            b.Start();
            StoryObjectiveManager objectives = WelroLorSystem.Instance.ObjectiveManager;
            StoryRewardPack reward = WelroLorSystem.Instance.RewardPack;

            objectives.NotifyEndDungeon();
            Assert.Equal(5u, reward.Resources.HardCurrency);
            Assert.Equal(0u, reward.Resources.SoftCurrency);
            Assert.True(b.Profile.IsStoryQuestObjectiveUnlocked("castle-arena", StoryCastleDifficulty.NORMAL, 0, 0));
            Assert.False(b.Profile.IsStoryQuestObjectiveUnlocked("castle-arena", StoryCastleDifficulty.NORMAL, 0, 2));

            // A replay of the dungeon: the objective is met again but pays nothing more.
            objectives.NotifyEndDungeon();
            Assert.Equal(5u, reward.Resources.HardCurrency);
        }

        [Fact]
        public void M14_kills_by_flag_of_one_dungeon_do_not_count_in_the_next()
        {
            TestScene.Reset();
            GameSceneBuilder b = GameSceneBuilder.Create();
            b.Start();
            StoryObjectiveManager objectives = WelroLorSystem.Instance.ObjectiveManager;
            EnemyData flagged = ScriptableObject.CreateInstance<EnemyData>();
            flagged.m_EnemyFlags = new[] { (EnemyFlag)4 };
            WelroLorSystem.Instance.GameEvent.OnEnemyDeath(flagged, false);
            WelroLorSystem.Instance.GameEvent.OnEnemyDeath(flagged, false);
            Assert.Equal(2, objectives.GetKillCountByFlag(4));

            // The next dungeon on the same manager.
            objectives.Deinitialize();
            objectives.Initialize(MightyBaseGame.Instance.CurrentLevel);
            Assert.Equal(0, objectives.GetKillCountByFlag(4));
        }

        [Fact]
        public void M15_level_complete_xp_levels_up_and_credits_level_rewards()
        {
            TestScene.Reset();
            SkillData skill = (SkillData)AssetByGuid("skill-whirlwind");
            MightyLevelUpsData levelUps = ScriptableObject.CreateInstance<MightyLevelUpsData>();
            levelUps.LevelUpsData = new MightyLevelUpData[4];
            levelUps.LevelUpsData[2] = ScriptableObject.CreateInstance<MightyLevelUpData>();
            levelUps.LevelUpsData[2].Rewards.Add(new MightyCurrencyRewardData { CurrencyType = MightyCurrencyType.Soft, CurrencyQuantity = 200 });
            levelUps.LevelUpsData[2].Rewards.Add(new MightySkillRewardData { SkillData = skill });
            levelUps.LevelUpsData[3] = ScriptableObject.CreateInstance<MightyLevelUpData>();
            levelUps.LevelUpsData[3].Rewards.Add(new MightyCurrencyRewardData { CurrencyType = MightyCurrencyType.Hard, CurrencyQuantity = 10 });
            MenuSceneBuilder scene = BuildMenu(b => Set(b.Menu, "m_levelUpsData", levelUps));
            MightyPlayerProfile profile = scene.Profile;
            uint soft = profile.Resources.SoftCurrency;
            uint hard = profile.Resources.HardCurrency;

            GameObject go = new GameObject("LevelComplete");
            go.SetActive(false);
            LevelCompleteUI levelComplete = go.AddComponent<LevelCompleteUI>();
            levelComplete.RewardPack = new RewardPack();
            levelComplete.RewardPack.GatherDrop(new CurrencyDrop(260, MightyCurrencyType.Experience, DropRarity.Common));
            levelComplete.RewardPack.GatherDrop(new CurrencyDrop(50, MightyCurrencyType.Soft, DropRarity.Common));
            levelComplete.OpenRewardPack();

            // 100 XP to level 2, 150 more to level 3, 10 left.
            Assert.Equal(3, profile.Experience.CurrentLevel);
            Assert.Equal(10u, profile.Experience.CurrentExperience);
            Assert.Equal(soft + 50 + 200, profile.Resources.SoftCurrency);
            Assert.Equal(hard + 10, profile.Resources.HardCurrency);
            Assert.Same(skill, profile.EquippedSkills[0]);
            Assert.True(scene.Menu.HasUnlockedSkill);
        }

        [Fact]
        public void M15_xp_past_the_last_level_keeps_the_last_level()
        {
            TestScene.Reset();
            MightyPlayerProfile profile = CreateGlobalData().PlayerProfile;
            uint[] table = MightyGlobalData.Instance.ExperiencePerLevel;
            uint all = 0;
            foreach (uint xp in table)
            {
                all += xp;
            }

            profile.Experience.RewardExperience(all + 5);
            Assert.Equal(table.Length, profile.Experience.CurrentLevel);
            Assert.Equal(table[table.Length - 1] + 5, profile.Experience.CurrentExperience);
            Assert.Equal(table[table.Length - 1], profile.Experience.ExperienceToNextLevel);
        }

        [Fact]
        public void M17_profile_round_trips_through_its_save_file()
        {
            string dataPath = TestScene.Reset();
            MightyPlayerProfile profile = CreateGlobalData().PlayerProfile;
            Gear sword = NewGear(GearType.OneHandSword, upgrade: 3, element: GearElement.Fire);
            Gear helmet = NewGear(GearType.Helmet);
            profile.Stash.AddStuffToStash(sword);
            profile.Stash.AddStuffToStash(helmet);
            profile.Stash.EquipStuff(sword);
            profile.Resources.AddCurrency(MightyCurrencyType.Hard, 42);
            profile.Resources.Materials[(int)MaterialType.D_1, (int)MaterialElement.Ice] = 7;
            profile.Experience.RewardExperience(130);
            CastleData castle = ScriptableObject.CreateInstance<CastleData>();
            castle.Guid = "castle-round-trip";
            profile.UnlockStoryCastle(castle);
            profile.UnlockStoryQuest(castle.Guid, StoryCastleDifficulty.NORMAL, 1);
            RewardPack pack = new RewardPack();
            pack.RewardCurrency(MightyCurrencyType.Soft, 300);
            profile.RewardPacks.Add(pack);
            profile.EquippedSkills[0] = (SkillData)AssetByGuid("skill-whirlwind");
            profile.TutorialProgression.CompleteTutorial(TutorialPrimary.FirstDungeon);
            SaveManager.Instance.Save(profile, true);

            // A restart: the scene objects go, the save file stays.
            PlayerLoop.Reset();
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(dataPath, "PlayerProfile.sav")));
            MightyPlayerProfile loaded = CreateGlobalData().PlayerProfile;

            Assert.NotSame(profile, loaded);
            Assert.Equal(2, loaded.Stash.StashCount);
            Gear loadedSword = loaded.Stash.GetEquippedGear(GearSlot.MainHand);
            Assert.Equal(GearElement.Fire, loadedSword.Element);
            Assert.Equal(3, loadedSword.UpgradeLevel);
            Assert.Equal(sword.Metascore, loadedSword.Metascore, 3);
            Assert.Equal(62u, loaded.Resources.HardCurrency);
            Assert.Equal(7u, loaded.Resources.Materials[(int)MaterialType.D_1, (int)MaterialElement.Ice]);
            Assert.Equal(2, loaded.Experience.CurrentLevel);
            Assert.Equal(30u, loaded.Experience.CurrentExperience);
            Assert.True(loaded.IsStoryQuestUnlocked(castle.Guid, StoryCastleDifficulty.NORMAL, 1));
            Assert.Single(loaded.RewardPacks);
            Assert.Equal(300u, loaded.RewardPacks[0].Resources.SoftCurrency);
            Assert.Equal("skill-whirlwind", loaded.EquippedSkills[0].Guid);
            Assert.True(loaded.TutorialProgression.IsTutorialCompleted(TutorialPrimary.FirstDungeon));
        }

        static MightyScriptableObject AssetByGuid(string guid)
        {
            return MightyDatabase<string, string, MightyScriptableObject>.GetAsset(guid, "Data/AssetDatabase");
        }

        [Fact]
        public void M20_fake_summons_cycle_and_score_their_gear()
        {
            TestScene.Reset();
            CreateGlobalData();
            GameObject go = new GameObject("StoryQuest");
            go.SetActive(false);
            MenuStoryQuest storyQuest = go.AddComponent<MenuStoryQuest>();
            Gear[][] stuff = new Gear[3][];
            for (int i = 0; i < 3; i++)
            {
                SummonData summon = new SummonData();
                stuff[i] = new[] { GearGenerator.GenerateNewGear(0.5f, 3, 1, GearType.Chest, "", GearElement.Neutral), GearGenerator.GenerateNewGear(0.5f, 3, 1, GearType.OneHandAxe, "", GearElement.Neutral) };
                stuff[i][0].UpgradeLevel = (ushort)i;
                Set(summon, "m_summonEquippedStuff", stuff[i]);
                storyQuest.m_FakeSummonsData[i] = summon;
            }

            storyQuest.CreateFakeSummonsData();
            Assert.Null(storyQuest.GetSummonData());
            List<SummonData> cycle = new List<SummonData>();
            for (int i = 0; i < 5; i++)
            {
                storyQuest.SetNextSummon();
                cycle.Add(storyQuest.GetSummonData());
            }
            Assert.Equal(new[] { storyQuest.m_FakeSummonsData[0], storyQuest.m_FakeSummonsData[1], storyQuest.m_FakeSummonsData[2], null, storyQuest.m_FakeSummonsData[0] }, cycle);

            SummonData second = storyQuest.m_FakeSummonsData[1];
            Assert.True(second.GetMetascore() > 0);
            Assert.Equal(stuff[1][0].Metascore + stuff[1][1].Metascore, second.GetMetascore(), 3);
            Assert.True(second.GetMetascore() > storyQuest.m_FakeSummonsData[0].GetMetascore());
        }

        [Fact]
        public void M21_generate_gear_from_drop_with_visual_and_stats()
        {
            TestScene.Reset();
            CreateGlobalData();
            GearDrop drop = new GearDrop(GearType.Gauntlets, 3, 1, GearElement.Ice, DropRarity.Rare);

            StuffVisual visual;
            Gear gear = Singleton<GearGenerator>.Instance.GenerateNewGear(drop, new System.Random(7), out visual, null);

            Assert.Equal(GearType.Gauntlets, gear.EquipmentType);
            Assert.Equal(GearElement.Ice, gear.Element);
            // Rank max 3 asks for a tier 2 visual.
            Assert.Equal("stuff-gauntlets-ice-2", gear.VisualGUID);
            Assert.Equal(visual.Guid, gear.VisualGUID);
            Assert.Equal(GearElement.Ice, visual.m_element);
            Assert.True(gear.Metascore > 0);
            Assert.True(gear.Stats.STR > 0 && gear.Stats.HP > 0);

            // Same item info at neutral alignment whatever the element; alignment moves score between the sides.
            Gear offensive = GearGenerator.GenerateNewGear(0f, 2, 1, GearType.Gauntlets, visual.Guid, GearElement.Ice);
            Gear defensive = GearGenerator.GenerateNewGear(1f, 2, 1, GearType.Gauntlets, visual.Guid, GearElement.Ice);
            offensive.UpdateGearScores();
            defensive.UpdateGearScores();
            Assert.Equal(offensive.Metascore, defensive.Metascore, 2);
            Assert.True(offensive.Stats.STR > defensive.Stats.STR);
            Assert.True(offensive.Stats.HP < defensive.Stats.HP);
        }

        [Fact]
        public void M22_asset_and_stuff_databases_resolve_guids_and_filter()
        {
            TestScene.Reset();
            MightyScriptableObject asset = MightyDatabase<string, string, MightyScriptableObject>.GetAsset("stuff-shield-neutral-3", "Data/AssetDatabase");
            StuffVisual shield = Assert.IsType<StuffVisual>(asset);
            Assert.Equal(GearType.Shield, shield.m_gearType);
            Assert.Equal(3, shield.m_tier);
            Assert.Throws<Exception>(() => StuffVisual.LoadStuffVisual("no-such-guid"));

            MightyStuffDataDictionary shields = MightyDatabase<GearType, StuffVisual, MightyStuffDataDictionary>.GetAsset(GearType.Shield, "Data/StuffDatabase");
            Assert.True(shields["stuff-shield-fire-1"].Matches(1, GearElement.Fire, null));
            Assert.False(shields["stuff-shield-fire-1"].Matches(2, GearElement.Fire, null));
        }

        [Fact]
        public void M23_enemy_stat_by_level_follows_its_row_formula()
        {
            TestScene.Reset();
            CreateGlobalData();
            EnemyGenerator.Initialize();

            // STR row: linear 10..400 over levels 1..60, clamped.
            Assert.Equal(10f, EnemyGenerator.GetStat(GameStats.STR, 1), 3);
            Assert.Equal(10f + 29f / 59f * 390f, EnemyGenerator.GetStat(GameStats.STR, 30), 3);
            Assert.Equal(400f, EnemyGenerator.GetStat(GameStats.STR, 90), 3);
            // HP row: exponential over [0, 3] from 100 to 8000.
            double t = 29.0 / 59.0 * 3.0;
            double expected = 100 + (Math.Exp(t) - 1) / (Math.Exp(3) - 1) * 7900;
            Assert.Equal(expected, EnemyGenerator.GetStat(GameStats.HP, 30), 1);
            Assert.True(EnemyGenerator.GetStat(GameStats.HP, 30) < 100 + 7900 * 29.0 / 59.0);
        }
    }
}
