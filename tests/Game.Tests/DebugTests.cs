using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Tools.Tests;
using BehaviorDesigner.Runtime;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;
using WelroLor;
using WelroLor.Cheats;
using Xunit;
using static Game.Tests.GameSceneBuilder;

namespace Game.Tests
{
    /// <summary>
    /// The debug parts (developer options, cheat codes, test screens, small tools), each started directly.
    /// </summary>
    public class DebugTests
    {
        #region Scene helpers

        /// <summary>
        /// Scene 0's global data with an experience table of 10000 a level.
        /// </summary>
        private static MightyGlobalData CreateGlobalData()
        {
            return GameSceneBuilder.CreateGlobalData(experiencePerLevel: new TextAsset(string.Join("\n", Enumerable.Repeat("10000", 40))));
        }

        private static void Cheat(MightyCheatCode code)
        {
            // As the developer panel calls it (SROptions.UseCheatCode).
            MightyCheats.CheatCodeBundle bundle = MightyCheats.CheatCodeBundleList[(int)code];
            Assert.True(bundle.IsValid(), code + " not valid");
            bundle.Activate();
        }

        #endregion

        #region Developer options panel

        /// <summary>
        /// SRDebugger's part: the panel lists SROptions.Current's public members that carry a Category, shows a
        /// method as a button and a property as a field.
        /// </summary>
        private static Dictionary<string, MemberInfo> OptionsPanel()
        {
            return typeof(SROptions).GetMembers(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.GetCustomAttribute<CategoryAttribute>() != null)
                .ToDictionary(m => m.Name);
        }

        private static void Press(Dictionary<string, MemberInfo> panel, string button)
        {
            ((MethodInfo)panel[button]).Invoke(SROptions.Current, null);
        }

        private static void Edit(Dictionary<string, MemberInfo> panel, string field, object value)
        {
            ((System.Reflection.PropertyInfo)panel[field]).SetValue(SROptions.Current, value);
        }

        private static object Read(Dictionary<string, MemberInfo> panel, string field)
        {
            return ((System.Reflection.PropertyInfo)panel[field]).GetValue(SROptions.Current);
        }

        [Fact]
        public void X1_options_panel_runs_cheats_edits_settings_dumps_resources_and_resets_the_save()
        {
            string dataPath = TestScene.Reset();
            MightyGlobalData data = CreateGlobalData();
            CreateStoryData(data, 2);
            TestScene.Create("DeviceParams", typeof(MightyDeviceParams));
            MightyPlayerProfile profile = data.PlayerProfile;
            uint soft = profile.Resources.SoftCurrency;
            Dictionary<string, MemberInfo> panel = OptionsPanel();

            Press(panel, "AddLargeQuantityOfSoftCurrency");
            Press(panel, "AddLargeQuantityOfHardCurrency");
            Press(panel, "AddLargeRangeOfMaterials");
            Press(panel, "UnlockAllLevels");
            // Game cheats are not valid outside a game: the buttons do nothing.
            Press(panel, "CompleteStage");
            Press(panel, "KillFloorEnemies");
            Assert.Equal(soft + 100000u, profile.Resources.SoftCurrency);
            Assert.Equal(MightyCheats.HARD_CURRENCY_QUANTITY_LARGE, profile.Resources.HardCurrency - 20u);
            Assert.Equal(MightyCheats.MATERIAL_QUANTITY, profile.Resources.Materials[0, 0]);
            Assert.True(profile.IsStoryQuestUnlocked("castle-1", StoryCastleDifficulty.NORMAL + 2, 1));

            Edit(panel, "Weather", false);
            Assert.False(MightyDeviceParams.Instance.Weather);
            Edit(panel, "VBlankCount", SROptions.VBlankCountSpace._2);
            Assert.Equal(SROptions.VBlankCountSpace._2, Read(panel, "VBlankCount"));
            // Without a menu the touch zone reads 0 and ignores edits.
            Edit(panel, "TouchZoneMinVelocity", 5f);
            Assert.Equal(0f, Read(panel, "TouchZoneMinVelocity"));

            new Mesh().name = "Rock";
            Press(panel, "DumpResourcesToCSV");
            string[] dumps = Directory.GetFiles(Path.Combine(dataPath, "Logs"), "UnityResources_*.csv");
            Assert.Equal(new[] { "AnimationClips.csv", "AudioClips.csv", "Meshs.csv", "ParticleSystems.csv", "Textures.csv" },
                dumps.Select(f => f.Substring(f.LastIndexOf('_') + 1)).OrderBy(f => f, StringComparer.Ordinal));
            Assert.StartsWith("Rock;", File.ReadAllText(dumps.Single(f => f.EndsWith("Meshs.csv"))));

            Press(panel, "StartTutorial");
            Assert.Equal(soft, data.PlayerProfile.Resources.SoftCurrency);
            Assert.True(data.PlayerProfile.TutorialProgression.m_areTutorialsAllowed);
            Press(panel, "ResetSave");
            PlayerLoop.Step();
            Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
            Assert.True(PlayerLoop.ExceptionCount == 0, "script exception: " + PlayerLoop.LastException);
        }

        #endregion

        #region Cheat codes

        [Fact]
        public void X2_currency_cheats_add_their_quantity_to_the_profile()
        {
            TestScene.Reset();
            MightyPlayerProfile profile = CreateGlobalData().PlayerProfile;
            MightyResourcesPack resources = profile.Resources;
            uint soft = resources.SoftCurrency, hard = resources.HardCurrency, shard = resources.ShardCurrency;

            Cheat(MightyCheatCode.AddSmallQuantityOfSoftCurrency);
            Cheat(MightyCheatCode.AddMediumQuantityOfSoftCurrency);
            Cheat(MightyCheatCode.AddLargeQuantityOfSoftCurrency);
            Cheat(MightyCheatCode.AddXLargeQuantityOfSoftCurrency);
            Cheat(MightyCheatCode.AddSmallQuantityOfHardCurrency);
            Cheat(MightyCheatCode.AddMediumQuantityOfHardCurrency);
            Cheat(MightyCheatCode.AddLargeQuantityOfHardCurrency);
            Cheat(MightyCheatCode.AddSmallQuantityOfRiftCurrency);
            Cheat(MightyCheatCode.AddMediumQuantityOfRiftCurrency);
            Cheat(MightyCheatCode.AddLargeQuantityOfRiftCurrency);
            Cheat(MightyCheatCode.AddLargeRangeOfMaterials);

            Assert.Equal(soft + 1111000u, resources.SoftCurrency);
            Assert.Equal(hard + 111000u, resources.HardCurrency);
            Assert.Equal(shard + 111000u, resources.ShardCurrency);
            foreach (uint count in resources.Materials)
            {
                Assert.Equal(MightyCheats.MATERIAL_QUANTITY, count);
            }
            Assert.Equal("Add 1000000 unit(s) of soft currency", MightyCheats.CheatCodeBundleList[(int)MightyCheatCode.AddXLargeQuantityOfSoftCurrency].CheatName);
        }

        [Fact]
        public void X2_experience_cheats_level_the_player_up()
        {
            TestScene.Reset();
            MightyPlayerExperience experience = CreateGlobalData().PlayerProfile.Experience;

            Cheat(MightyCheatCode.AddSmallQuantityOfExperience);
            Cheat(MightyCheatCode.AddMediumQuantityOfExperience);
            Cheat(MightyCheatCode.AddLargeQuantityOfExperience);

            // 111000 XP at 10000 a level: 11 levels up, 1000 left over.
            Assert.Equal(12, experience.CurrentLevel);
            Assert.Equal(1000u, experience.CurrentExperience);
        }

        /// <summary>
        /// The story data as MightyMetagame.InitializeStoryData builds it, from castles of two quests each.
        /// </summary>
        private static StoryData CreateStoryData(MightyGlobalData data, int castleCount)
        {
            StoryData story = new StoryData();
            for (int i = 0; i < castleCount; i++)
            {
                CastleData castle = ScriptableObject.CreateInstance<CastleData>();
                castle.Guid = "castle-" + i;
                castle.Quests.Add(ScriptableObject.CreateInstance<QuestData>());
                castle.Quests.Add(ScriptableObject.CreateInstance<QuestData>());
                story.CastleList.Add(castle);
            }
            story.Initialize();
            data.StoryData = story;
            return story;
        }

        [Fact]
        public void X2_stash_cheats_add_generated_gear_and_upgrade_the_equipped_gear()
        {
            TestScene.Reset();
            MightyPlayerStash stash = CreateGlobalData().PlayerProfile.Stash;
            Gear helmet = GearGenerator.GenerateNewGear(0.5f, 3, 1, GearType.Helmet, "stuff-helmet-neutral-1", GearElement.Neutral);
            stash.AddStuffToStash(helmet);
            stash.EquipStuff(helmet);
            int count = stash.StashedGear.Count;

            // Each of the 100 random drops is added: the shipped visuals hold every type and element in every tier.
            Cheat(MightyCheatCode.Add100StuffsToStash);
            Assert.Equal(100, stash.StashedGear.Count - count);
            count = stash.StashedGear.Count;
            Cheat(MightyCheatCode.AddAllStuffVisualsToStash);
            Assert.True(stash.StashedGear.Count > count);

            Cheat(MightyCheatCode.UpgradeAllEquippedStuffToMaxPotential);
            Assert.Equal(helmet.GetBestRankUpLevel(), helmet.RankLevel);
            Assert.False(helmet.CanUpgrade());
            Assert.Equal(helmet.AffixLevelMax, helmet.AffixLevel);
        }

        [Fact]
        public void X2_unlock_cheats_open_castles_quests_and_difficulties_and_save()
        {
            string dataPath = TestScene.Reset();
            MightyGlobalData data = CreateGlobalData();
            CreateStoryData(data, 2);
            MightyPlayerProfile profile = data.PlayerProfile;
            File.Delete(Path.Combine(dataPath, "PlayerProfile.sav"));

            Cheat(MightyCheatCode.UnlockAllCastleAllDifficulty);
            Assert.True(profile.IsStoryCastleUnlocked("castle-1"));
            Assert.True(profile.IsStoryQuestUnlocked("castle-1", StoryCastleDifficulty.NORMAL + 2, 0));
            Assert.False(profile.IsStoryQuestUnlocked("castle-1", StoryCastleDifficulty.NORMAL, 1));
            Assert.True(File.Exists(Path.Combine(dataPath, "PlayerProfile.sav")));

            Cheat(MightyCheatCode.UnlockAllCastleAllQuest);
            Assert.True(profile.IsStoryQuestUnlocked("castle-1", StoryCastleDifficulty.NORMAL, 1));

            Cheat(MightyCheatCode.UnlockAllCastleAllQuestAllDifficulty);
            for (int castle = 0; castle < 2; castle++)
            {
                for (int difficulty = 0; difficulty < (int)StoryCastleDifficulty.COUNT; difficulty++)
                {
                    Assert.True(profile.IsStoryQuestUnlocked("castle-" + castle, (StoryCastleDifficulty)difficulty, 1));
                }
            }
        }

        /// <summary>A game scene whose hero has one skill equipped (a self-buff with a 10 s cooldown), and a summon.</summary>
        private static GameSceneBuilder GameWithSkilledHero(Action<GameSceneBuilder> dress = null)
        {
            GameSceneBuilder b = GameSceneBuilder.Create();
            dress?.Invoke(b);
            b.SummonPrefab = b.CharacterPrefab("Summon");
            b.SummonData = new SummonData();
            Set(b.SummonData, "m_summonEquippedStuff", new Gear[0]);
            b.SummonBehaviour = GameSceneBuilder.Tree(new BehaviorDesigner.Runtime.Tasks.Sequence());
            Set(b.GlobalData, "m_shouldSpawnSummon", true);
            b.Profile.LevelDescriptor.SummonData = b.SummonData;
            SkillData skill = ScriptableObject.CreateInstance<SkillData>();
            skill.m_action = GameSceneBuilder.Action(GameSceneBuilder.TargetForm(TargetTypes.Self), ScriptableObject.CreateInstance<BuffEffect>(), cooldownType: CooldownType.Timer, cooldown: 10f);
            b.Profile.EquippedSkills[0] = skill;
            // The dungeon audio's death sound, played when the hero dies.
            DungeonAudio audio = Get<GameObject>(b.DataManager, "m_dungeonAudioSourcesPrefab").GetComponent<DungeonAudio>();
            Set(audio, "m_PlayerDeath", GameSceneBuilder.Asset<SoundData>("m_Sounds", new List<AudioClip> { (AudioClip)Activator.CreateInstance(typeof(AudioClip), true) }, "m_SoundPlayerData", GameSceneBuilder.Asset<SoundPlayerSingleData>()));
            return b.Start();
        }

        private static bool IsActive(MightyCheatCode code)
        {
            return MightyCheats.CheatCodeBundleList[(int)code].IsActive();
        }

        [Fact]
        public void X2_player_and_summon_cheats_toggle_invincibility_one_shot_and_cooldowns_and_kill()
        {
            GameSceneBuilder b = GameWithSkilledHero();
            HumanGamePlayer player = b.Player;
            float hp = player.CurrentStats.HP;
            float strength = player.CurrentStats.STR;
            AttackReport report = new AttackReport();

            Cheat(MightyCheatCode.PlayerInvincible);
            Assert.True(IsActive(MightyCheatCode.PlayerInvincible));
            player.Hit(ActionEffectTypes.Physical, hp * 10f, false, 0, 0f, ref report);
            Assert.Equal(hp, player.CurrentStats.HP);
            Cheat(MightyCheatCode.PlayerInvincible);
            Assert.False(IsActive(MightyCheatCode.PlayerInvincible));

            Cheat(MightyCheatCode.PlayerOneShotAttack);
            Assert.True(IsActive(MightyCheatCode.PlayerOneShotAttack));
            Assert.True(player.CurrentStats.STR >= strength + 1000000f);
            Cheat(MightyCheatCode.PlayerOneShotAttack);
            Assert.Equal(strength, player.CurrentStats.STR);

            List<MightySkill> skills = Get<List<MightySkill>>(player, "m_skills");
            MightyActionData skillData = b.Profile.EquippedSkills[0].m_action;
            Assert.Single(skills);
            Cheat(MightyCheatCode.PlayerNoSkillCooldown);
            Assert.True(IsActive(MightyCheatCode.PlayerNoSkillCooldown));
            Assert.Equal(CooldownType.None, skills[0].SkillAction.ActionCooldownType);
            // The shared asset keeps its cooldown: the action runs on a copy.
            Assert.Equal(CooldownType.Timer, skillData.m_cooldownType);
            Cheat(MightyCheatCode.PlayerNoSkillCooldown);
            Assert.Equal(CooldownType.Timer, skills[0].SkillAction.ActionCooldownType);

            // The summon's toggles act on the summon alone.
            GamePlayer summon = b.Entities.SummonPlayer;
            Cheat(MightyCheatCode.SummonInvincible);
            Cheat(MightyCheatCode.SummonOneShotAttack);
            Assert.True(IsActive(MightyCheatCode.SummonInvincible));
            Assert.True(IsActive(MightyCheatCode.SummonOneShotAttack));
            Assert.True(summon.CurrentStats.DEF >= 1f);
            Assert.False(IsActive(MightyCheatCode.PlayerInvincible));
            // It has no skills: nothing to take the cooldown off.
            Cheat(MightyCheatCode.SummonNoSkillCooldown);
            Assert.False(IsActive(MightyCheatCode.SummonNoSkillCooldown));

            Assert.True(PlayerLoop.ExceptionCount == 0, "script exception: " + PlayerLoop.LastException);

            // Through the registry's guarded call: the death flow past the hit (game system, weapon tracking) is
            // the game scene's, not built here.
            MightyCheats.ActivateCheatCode(MightyCheatCode.KillPlayer);
            Assert.True(player.IsDying);
            Assert.Equal(0f, player.CurrentStats.HP);
        }

        [Fact]
        public void X2_enemy_cheats_toggle_invincibility_and_attack_range_and_kill_the_floor()
        {
            GameSceneBuilder b = GameSceneBuilder.Create();
            ExternalBehaviorTree tree = GameSceneBuilder.Tree(new BehaviorDesigner.Runtime.Tasks.Sequence(), GameSceneBuilder.Shared<SharedFloat>("attackRange"));
            b.EnemyPrefab("SoldierSkeleton", tree);
            b.Start();
            Enemy[] enemies = { GameSceneBuilder.SpawnEnemy("SoldierSkeleton", new Vector3(3f, 0f, 0f)), GameSceneBuilder.SpawnEnemy("SoldierSkeleton", new Vector3(-3f, 0f, 0f)) };
            PlayerLoop.Run(1f);
            float hp = enemies[0].CurrentStats.HP;
            AttackReport report = new AttackReport();

            Cheat(MightyCheatCode.EnemiesInvincible);
            Assert.True(IsActive(MightyCheatCode.EnemiesInvincible));
            enemies[0].Hit(ActionEffectTypes.Physical, hp * 10f, false, 0, 0f, ref report);
            Assert.Equal(hp, enemies[0].CurrentStats.HP);
            Cheat(MightyCheatCode.EnemiesInvincible);
            Assert.False(IsActive(MightyCheatCode.EnemiesInvincible));

            SharedFloat attackRange = (SharedFloat)enemies[1].GetComponent<BehaviorTree>().GetVariable("attackRange");
            Assert.False(IsActive(MightyCheatCode.EnemiesNoAttack));
            Cheat(MightyCheatCode.EnemiesNoAttack);
            Assert.True(IsActive(MightyCheatCode.EnemiesNoAttack));
            Assert.Equal(0f, attackRange.Value);
            Cheat(MightyCheatCode.EnemiesNoAttack);
            Assert.Equal(3f, attackRange.Value);

            // Their trees (Death) take them from there.
            Cheat(MightyCheatCode.KillFloorEnemies);
            Assert.All(enemies, e => Assert.Equal(0f, e.CurrentStats.HP));
            Assert.False(b.Player.IsDying);
        }

        [Fact]
        public void X2_skill_cooldown_cheats_toggle_enemy_and_summon_skills_and_restore_their_data()
        {
            // The enemy's data holds one skill with a 5 s cooldown, as a skilled enemy's asset would.
            MightyActionData enemySkill = null;
            GameSceneBuilder b = GameWithSkilledHero(g =>
            {
                // The floor intro reads the hero's main-hand weapon.
                g.Equip(GearType.OneHandSword, "stuff-onehandsword-neutral-1");
                g.EnemyPrefab("SoldierSkeleton", GameSceneBuilder.Tree(new BehaviorDesigner.Runtime.Tasks.Sequence()));
                enemySkill = GameSceneBuilder.Action(GameSceneBuilder.TargetForm(TargetTypes.Self), ScriptableObject.CreateInstance<BuffEffect>(), cooldownType: CooldownType.Timer, cooldown: 5f);
                Resources.Load<EnemyData>("Data/Enemies/EnemiesData/SoldierSkeleton").m_skills = new[] { enemySkill };
            });
            Enemy enemy = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", new Vector3(3f, 0f, 0f));
            PlayerLoop.Run(1f);
            MightySkill skill = Get<List<MightySkill>>(enemy, "m_skills").Single();

            Cheat(MightyCheatCode.EnemiesNoSkillCooldown);
            Assert.True(IsActive(MightyCheatCode.EnemiesNoSkillCooldown));
            Assert.Equal(CooldownType.None, skill.SkillAction.ActionCooldownType);
            Assert.Equal(CooldownType.Timer, enemySkill.m_cooldownType);
            Cheat(MightyCheatCode.EnemiesNoSkillCooldown);
            Assert.False(IsActive(MightyCheatCode.EnemiesNoSkillCooldown));
            Assert.Equal(CooldownType.Timer, skill.SkillAction.ActionCooldownType);

            // The summon given the hero's skill (its cooldowns are restored from the hero's equipped skills).
            GamePlayer summon = b.Entities.SummonPlayer;
            summon.PlayerInfo.EquippedSkills = (SkillData[])b.Profile.EquippedSkills.Clone();
            typeof(GamePlayer).GetMethod("InitializeSkills", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(summon, null);
            MightySkill summonSkill = Get<List<MightySkill>>(summon, "m_skills").Single();
            Cheat(MightyCheatCode.SummonNoSkillCooldown);
            Assert.True(IsActive(MightyCheatCode.SummonNoSkillCooldown));
            Assert.Equal(CooldownType.None, summonSkill.SkillAction.ActionCooldownType);
            Assert.False(IsActive(MightyCheatCode.PlayerNoSkillCooldown));
            Cheat(MightyCheatCode.SummonNoSkillCooldown);
            Assert.False(IsActive(MightyCheatCode.SummonNoSkillCooldown));
            Assert.Equal(CooldownType.Timer, summonSkill.SkillAction.ActionCooldownType);
            Assert.True(PlayerLoop.ExceptionCount == 0, "script exception: " + PlayerLoop.LastException);
        }

        [Fact]
        public void X2_complete_floor_takes_the_player_to_the_next_floor()
        {
            // The dungeon tests' story scene: a real level of two floors from the test dungeon.
            GameSceneBuilder b = (GameSceneBuilder)typeof(DungeonTests).GetMethod("StoryScene", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { GameModes.Story });
            b.Start();
            MightyLevel level = (MightyLevel)b.Game.CurrentLevel;
            Assert.True(GameSceneBuilder.RunUntil(() => !ControlManager.Instance.Lock, 20f), "intro never ends");
            Assert.Equal(0, level.CurrentFloorIndex);
            List<string> errors = new List<string>();
            Application.LogCallback onLog = (message, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };
            Application.logMessageReceived += onLog;

            Cheat(MightyCheatCode.CompleteFloor);
            Assert.True(GameSceneBuilder.RunUntil(() => level.CurrentFloorIndex == 1 && !ControlManager.Instance.Lock, 20f), "no floor change");
            Application.logMessageReceived -= onLog;
            Assert.True(errors.Count == 0, string.Join("\n", errors));
            Assert.True(PlayerLoop.ExceptionCount == 0, "script exception: " + PlayerLoop.LastException);
        }

        [Fact]
        public void X2_stage_cheats_end_the_story_stage_with_objectives_met_and_drops_kept()
        {
            GameSceneBuilder b = GameSceneBuilder.Create().Start();
            PlayerLoop.Run(1f);
            // The quest being played was reached from its castle's map: the story data is loaded and the castle open.
            LevelDescriptor level = b.GlobalData.CurrentLevelDesc;
            b.Profile.UnlockStoryCastle(level.CastleData);
            b.Profile.UnlockStoryQuest(level.CastleId, level.CastleDifficulty, level.QuestIndex);
            b.GlobalData.StoryData = new StoryData();
            b.GlobalData.StoryData.CastleList.Add(level.CastleData);
            b.GlobalData.StoryData.Initialize();
            MightyStoryGameSystem system = (MightyStoryGameSystem)WelroLorSystem.Instance;
            StoryObjective objective = ScriptableObject.CreateInstance<StoryObjective>();
            objective.ObjectiveDrops.Add(new CurrencyDrop(50, MightyCurrencyType.Soft, DropRarity.Common));
            Set(objective, "m_conditionList", new List<I_Condition> { null });
            system.ObjectiveManager.CurrentObjectives.Add(objective);

            // The cheat logs its own failures: none expected.
            List<string> errors = new List<string>();
            Application.LogCallback onLog = (message, stack, type) => { if (type != LogType.Log) errors.Add(message); };
            Application.logMessageReceived += onLog;
            Cheat(MightyCheatCode.CompleteStage);
            Application.logMessageReceived -= onLog;
            Assert.True(errors.Count == 0, string.Join("\n", errors));

            StoryObjective met = system.ObjectiveManager.CurrentObjectives.Single();
            Assert.NotSame(objective, met);
            Assert.Empty(Get<List<I_Condition>>(met, "m_conditionList"));
            Assert.Single(Get<List<I_Condition>>(objective, "m_conditionList"));
            Assert.Same(objective.ObjectiveDrops, met.ObjectiveDrops);
            object modeLogic = Get<object>(b.Game, "m_gameModeFSM");
            Assert.Equal(WelroLorStates.PrepareEndGame, Get<WelroLorStates>(modeLogic, "m_currentKey"));
        }

        [Fact]
        public void X2_profile_cheats_are_not_valid_without_global_data()
        {
            TestScene.Reset();
            Assert.False(MightyCheats.CanActivateCheatCode(MightyCheatCode.AddSmallQuantityOfSoftCurrency));
            Assert.False(MightyCheats.CanActivateCheatCode(MightyCheatCode.AddAllStuffVisualsToStash));
            Assert.False(MightyCheats.CanActivateCheatCode(MightyCheatCode.KillPlayer));
            Assert.False(MightyCheats.CanActivateCheatCode(MightyCheatCode.CompleteStage));
            // An activation that throws is caught and logged, never reaches the panel.
            MightyCheats.ActivateCheatCode(MightyCheatCode.UnlockAllCastleAllQuest);
        }

        #endregion

        #region Level-up popup

        [Fact]
        public void X3_test_level_up_shows_the_next_level_and_its_rewards()
        {
            TestScene.Reset();
            MightyLevelUpsData levelUps = ScriptableObject.CreateInstance<MightyLevelUpsData>();
            levelUps.LevelUpsData = new MightyLevelUpData[3];
            levelUps.LevelUpsData[2] = ScriptableObject.CreateInstance<MightyLevelUpData>();
            levelUps.LevelUpsData[2].Rewards.Add(new MightyCurrencyRewardData { CurrencyType = MightyCurrencyType.Soft, CurrencyQuantity = 150000 });
            levelUps.LevelUpsData[2].Rewards.Add(new MightyCurrencyRewardData { CurrencyType = MightyCurrencyType.Hard, CurrencyQuantity = 10 });
            // The popup's reward entry prefab: an icon and a value.
            GameObject reward = new GameObject("RewardPrefab");
            reward.SetActive(false);
            MenuSceneBuilder.Child(reward, "Icon").AddComponent<Image>();
            MenuSceneBuilder.Child(reward, "Value").AddComponent<Text>();
            OnlineMainProcess.Instance.IsOnline = false;
            MenuSceneBuilder menu = MenuSceneBuilder.Build(b =>
            {
                GameSceneBuilder.Set(b.Menu, "m_levelUpsData", levelUps);
                GameSceneBuilder.Set(b.Menu.LevelUpPopup, "m_rewardPrefab", reward);
            });
            LevelUpPopup popup = menu.Menu.LevelUpPopup;
            popup.gameObject.SetActive(false);

            menu.Menu.TestLevelUp();

            Assert.True(popup.gameObject.activeInHierarchy);
            Assert.Equal("2", GameSceneBuilder.Get<Text>(popup, "m_levelText").text);
            Transform rewards = GameSceneBuilder.Get<Transform>(popup, "m_rewardsLayout");
            Assert.Equal(2, rewards.childCount);
            Assert.Equal("10", rewards.GetChild(0).GetChild(1).GetComponent<Text>().text);
            Assert.Equal("150 K", rewards.GetChild(1).GetChild(1).GetComponent<Text>().text);

            popup.OnNextTapped();
            Assert.False(popup.gameObject.activeInHierarchy);
            menu.Menu.TestLevelUp();
            Assert.Equal("3", GameSceneBuilder.Get<Text>(popup, "m_levelText").text);

            // Two levels gained in a row: the second is shown from the queue, then the footer
            // comes back.
            popup.OnNextTapped();
            GameObject footer = GameSceneBuilder.Get<GameObject>(popup, "m_footer");
            Assert.True(footer.activeSelf);
            popup.LevelUp(2);
            popup.LevelUp(3);
            popup.OnNextTapped();
            Assert.Equal("3", GameSceneBuilder.Get<Text>(popup, "m_levelText").text);
            popup.OnNextTapped();
            Assert.False(popup.gameObject.activeInHierarchy);
            Assert.True(footer.activeSelf);
            Assert.True(PlayerLoop.ExceptionCount == 0, "script exception: " + PlayerLoop.LastException);
        }

        #endregion

        #region DummySavableTest

        [Fact]
        public void X4_dummy_savable_increments_soft_and_round_trips_the_save()
        {
            TestScene.Reset();
            CreateGlobalData();
            GameObject go = new GameObject("DummySavable");
            go.SetActive(false);
            DummySavableTest screen = go.AddComponent<DummySavableTest>();
            screen.XPText = TestScene.Create("Label", typeof(Text)).GetComponent<Text>();
            go.SetActive(true);
            PlayerLoop.Step();

            screen.Increment();
            screen.Increment();
            screen.decrement();
            PlayerLoop.Step();
            Assert.Equal(1u, screen.m_profile.Resources.SoftCurrency);
            Assert.Equal("1", screen.XPText.text);

            screen.SaveToFile();
            screen.Increment();
            screen.LoadFromSave();
            PlayerLoop.Step();
            Assert.Equal(1u, screen.m_profile.Resources.SoftCurrency);
            Assert.Equal("1", screen.XPText.text);
            Assert.Null(PlayerLoop.LastException);
        }

        #endregion

        #region Mock HUD

        [Fact]
        public void X5_mock_hud_values_follow_their_timelines_in_gui_time()
        {
            TestScene.Reset();
            Mock_UI_InGame_TrackedEntity hud = TestScene.Create("MockHud", typeof(Mock_UI_InGame_TrackedEntity)).GetComponent<Mock_UI_InGame_TrackedEntity>();
            // The HUD runs on the real clock: a paused game does not stop it.
            Time.timeScale = 0f;

            PlayerLoop.Run(1.5f);
            Assert.Equal(1f, hud.m_Hp.m_Value);
            Assert.Equal(0f, hud.m_Xp.m_Value);
            PlayerLoop.Run(1f);
            Assert.Equal(0.9f, hud.m_Hp.m_Value);
            Assert.Equal(365f, hud.m_Coins.m_Value);
            Assert.Equal(0.1f, hud.m_Skill3.m_Value);
            PlayerLoop.Run(6f);
            Assert.Equal(0f, hud.m_Hp.m_Value);
            Assert.Equal(10260f, hud.m_Xp.m_Value);
            // After the last time the timeline starts again.
            PlayerLoop.Run(1f);
            Assert.Equal(1f, hud.m_Hp.m_Value);
            Assert.Equal(0, PlayerLoop.ExceptionCount);
        }

        #endregion

        #region Small components

        private class EventRecorder : MonoBehaviour, IAnimationEventListener
        {
            public List<string> Events = new List<string>();

            public void OnAnimationEvent(string eventName)
            {
                Events.Add(eventName);
            }
        }

        [Fact]
        public void X6_small_components_forward_events_lock_rotation_scale_and_draw_bounds()
        {
            TestScene.Reset();
            GameObject a = TestScene.Create("ListenerA", typeof(EventRecorder));
            GameObject b = TestScene.Create("ListenerB", typeof(EventRecorder));
            GameObject forwarderObject = new GameObject("Forwarder");
            forwarderObject.SetActive(false);
            AnimationEventForwarder forwarder = forwarderObject.AddComponent<AnimationEventForwarder>();
            forwarder.Listeners = new[] { a, b };
            forwarderObject.SetActive(true);

            GameObject parent = new GameObject("Parent");
            GameObject locked = new GameObject("Locked");
            locked.transform.SetParent(parent.transform, false);
            locked.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
            locked.AddComponent<LocalRotationAsWorldRotationComponent>();

            GameObject scaled = new GameObject("Scaled");
            scaled.SetActive(false);
            RandomScaleBehaviour random = scaled.AddComponent<RandomScaleBehaviour>();
            random.MinRandomScale = 2f;
            random.MaxRandomScale = 3f;
            scaled.SetActive(true);

            PlayerLoop.Step();
            forwarder.OnAnimationEvent("Hit");
            Assert.Equal(new[] { "Hit" }, a.GetComponent<EventRecorder>().Events);
            Assert.Equal(new[] { "Hit" }, b.GetComponent<EventRecorder>().Events);

            parent.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            PlayerLoop.Step();
            Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 30f, 0f), locked.transform.rotation) < 0.01f);

            float s = scaled.transform.localScale.x;
            Assert.InRange(s, 2f, 3f);
            Assert.Equal(s, scaled.transform.localScale.y);
            Assert.Equal(s, scaled.transform.localScale.z);

            // The editor's gizmo pass.
            GameObject bounded = TestScene.Create("Bounded", typeof(DisplayBounds));
            Gizmos.color = Color.white;
            typeof(DisplayBounds).GetMethod("OnDrawGizmos", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bounded.GetComponent<DisplayBounds>(), null);
            Assert.Equal(Color.yellow, Gizmos.color);
            Assert.Equal(0, PlayerLoop.ExceptionCount);
        }

        [Fact]
        public void X6_random_scale_without_bounds_is_one_and_a_listener_without_interface_fails_at_start()
        {
            TestScene.Reset();
            GameObject scaled = TestScene.Create("Scaled", typeof(RandomScaleBehaviour));
            GameObject forwarderObject = new GameObject("Forwarder");
            forwarderObject.SetActive(false);
            forwarderObject.AddComponent<AnimationEventForwarder>().Listeners = new[] { new GameObject("NoListener") };
            forwarderObject.SetActive(true);

            PlayerLoop.Step();

            Assert.Equal(Vector3.one, scaled.transform.localScale);
            Assert.Equal(1, PlayerLoop.ExceptionCount);
            Assert.Contains("no IAnimationEventListener found on NoListener", PlayerLoop.LastException.Message);
        }

        #endregion

        #region Number formatting and UI fit

        [Theory]
        [InlineData(15423ul, NumberFormatter.NumberFormat.Default, "15423")]
        [InlineData(15423ul, NumberFormatter.NumberFormat.Separators, "15.423")]
        [InlineData(99999ul, NumberFormatter.NumberFormat.BigNumber, "99.999")]
        [InlineData(150000000ul, NumberFormatter.NumberFormat.BigNumber, "150 M")]
        public void X7_number_formatter_formats(ulong value, NumberFormatter.NumberFormat format, string expected)
        {
            Assert.Equal(expected, NumberFormatter.Format(value, format));
        }

        [Fact]
        public void X7_fit_to_parent_scales_by_the_height_ratio()
        {
            TestScene.Reset();
            GameObject parent = TestScene.Create("Parent", typeof(RectTransform));
            GameObject child = TestScene.Create("Child", typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            parent.GetComponent<RectTransform>().sizeDelta = new Vector2(300f, 1080f);
            child.GetComponent<RectTransform>().sizeDelta = new Vector2(900f, 540f);

            UITools.FitToParentHomothetically(child, parent);

            Assert.Equal(new Vector3(2f, 2f, 2f), child.transform.localScale);
        }

        #endregion
    }
}
