/*
 * Holds one player's saved state: equipped skills, gear stash, resources, experience, story
 * progression, reward packs, and tutorial, drop-table and gacha progression. It converts that
 * state to and from the PlayerProfileData snapshot used by the save system. Gear upgrade and
 * rank-up each pair a check method, which returns an error enum, with an action that pays from
 * Resources and changes the gear. The actions do not repeat the check, so callers run it first.
 * Story progress is looked up by castle GUID and then by difficulty byte, and after a save the
 * snapshot is copied into the online profile when the game is online.
 */
using System.Collections.Generic;
using UnityEngine;
using Rendavio;
using System;

namespace WelroLor
{
    /// <summary>
    /// Class containing the data of a player.
    /// Contains gear, skill, profile and everything else needed from the player.
    /// </summary>
    [SavableFileName("PlayerProfile.sav")]
    [Serializable]
    public class MightyPlayerProfile : Savable
    {
        /// <summary>
        /// Returned by CanUpgradeGear; only None means UpgradeGear may be called.
        /// </summary>
        public enum CanUpgradeGearError
        {
            None,
            TopUpgradeLevelReached,
            NotEnoughCurrency,
        }

		/// <summary>
		/// Returned by CanRankUpGear; NotEnoughResources also means the caller's debts pack was
		/// filled.
		/// </summary>
		public enum CanRankUpGearError
		{
			None,
			CannotRankUp,
			NotEnoughResources,
		}

		/// <summary>
		/// Level scenario that will be used when sceen loads
		/// </summary>
		public LevelDescriptor LevelDescriptor;

		/// <summary>
		/// Loading fills these slots by position from the saved skill ID list, so that list must
		/// never hold more IDs than this count.
		/// </summary>
		public const int MightyEquippedSkillsCount = 3;
        [SerializeField]
        private SkillData[] m_equippedSkills = new SkillData[MightyEquippedSkillsCount];

        [SerializeField]
        private MightyPlayerStash m_stash = new MightyPlayerStash();

        [SerializeField]
        private MightyResourcesPack m_resources = new MightyResourcesPack();

        /// <summary>
        /// This field, the reward packs and the drop-table and gacha progressions reach the save
        /// only through the PlayerProfileData snapshot built in GetSavableObject.
        /// </summary>
        private MightyPlayerExperience m_experience = new MightyPlayerExperience();

        /// <summary>
        /// Watchers called by NotifySkillChanged. Registering the same delegate twice keeps one
        /// entry.
        /// </summary>
        private List<System.Action> m_skillChangedListener = new List<System.Action>();

        [SerializeField]
        private MightyStoryProgressionData m_storyProgression = new MightyStoryProgressionData();

        private RewardPackCollection m_rewardPacks = new RewardPackCollection();

        [SerializeField]
        private MightyPlayerTutorialProgression m_tutorialProgression = new MightyPlayerTutorialProgression();

        private DropTableProgression m_dropTableProgression = new DropTableProgression();
        private GachaProgression m_gachaProgression = new GachaProgression();


        /// <summary>
        /// One snapshot object is reused on every save, so GetSavableObject always returns this
        /// same instance, refilled with the current state.
        /// </summary>
        private PlayerProfileData m_profileData = new PlayerProfileData();

        /// <summary>
        /// A temporary variable to avoid some garbage generation
        /// </summary>
        [NonSerialized] private static MightyResourcesPack s_gearUpgradeCostPack = new MightyResourcesPack();

        /// <summary>
        /// Both metascore accessors delegate to the stash, which scores only equipped gear.
        /// </summary>
        public float Metascore { get { return Stash.GetEquippedGearMetascore(); } }

        public float GetMetascore(GearElement element, float elementalReduction)
        {
            return Stash.GetEquippedGearMetascore(element, elementalReduction);
        }

        public SkillData[] EquippedSkills { get { return m_equippedSkills; } }
        public MightyPlayerStash Stash { get { return m_stash; } }

        public void UpgradeGear(Gear gear)
        {
            // The cost is computed before Upgrade changes the gear, so the amount paid and the
            // amount tracked are those of the level being bought.
            uint upgradeCost = GearSystemData.ComputeUpgradeCost(gear);
            Resources.PayCost(upgradeCost);
            gear.Upgrade();

            // CreatureEnhancment TrackingEvent
            MightyTrackingManager.GearUpgradeEvent(string.Empty, gear.StatsLevel, gear.VisualGUID, gear.GearSlot, string.Empty, 0, "levelup", (int)upgradeCost);
		}

        public CanUpgradeGearError CanUpgradeGear(Gear gear)
        {
            // The top-level check comes first, so maxed gear reports TopUpgradeLevelReached even
            // when the player is also short of currency.
            if (!gear.CanUpgrade())
            {
                return CanUpgradeGearError.TopUpgradeLevelReached;
            }
            else
            {
                uint upgradeCost = GearSystemData.ComputeUpgradeCost(gear);
                if (!Resources.HasEnoughtCurrency(MightyCurrencyType.Soft, upgradeCost))
                {
                    return CanUpgradeGearError.NotEnoughCurrency;
                }
                else
                {
                    return CanUpgradeGearError.None;
                }
            }
        }

        public void RankUpGear(Gear gear)
        {
            // Fills the static pack shared by every profile. Its content holds only until the next
            // rank-up cost query.
            GearSystemData.GetRankUpCost(gear, ref s_gearUpgradeCostPack);
            Resources.PayCost(s_gearUpgradeCostPack);
            gear.RankUp();

            // CreatureEnhancment TrackingEvent
            MightyTrackingManager.GearUpgradeEvent(string.Empty, gear.StatsLevel, gear.VisualGUID, gear.GearSlot, string.Empty, 0, "rankup", (int)s_gearUpgradeCostPack.SoftCurrency);
            // Sends one materials event per non-zero cost cell. The balance reported is read after
            // PayCost, so it is what remains after paying.
            for (MaterialType materialType = MaterialType.A_1; materialType <= MaterialType.E_2; ++materialType)
            {
                for (MaterialElement materialElement = MaterialElement.Universal; materialElement <= MaterialElement.Nature; ++materialElement)
                {
                    var count = s_gearUpgradeCostPack.Materials[(int)materialType, (int)materialElement];
                    if (count > 0)
                    {
                        // CreatureEnhancment TrackingEvent
                        MightyTrackingManager.MaterialsUsedEvent(materialType, (int)count, (int)Resources.Materials[(int)materialType, (int)materialElement], gear.VisualGUID, gear.GearSlot, string.Empty, 0);
                    }
                }
            }
        }

        /// <summary>
        /// debtsPack is left untouched when the gear cannot rank up or the player can afford it. It
        /// is reset and filled with the shortfall only when resources are missing.
        /// </summary>
        public CanRankUpGearError CanRankUpGear(Gear gear, ref MightyResourcesPack debtsPack)
        {
            if (!gear.CanRankUp())
            {
                return CanRankUpGearError.CannotRankUp;
            }
            else
            {
                GearSystemData.GetRankUpCost(gear, ref s_gearUpgradeCostPack);
                if (!Resources.Contains(s_gearUpgradeCostPack))
                {
                    debtsPack.Reset();
                    MightyResourcesPack.ComputeDebts(Resources, s_gearUpgradeCostPack, ref debtsPack);
                    return CanRankUpGearError.NotEnoughResources;
                }
                else
                {
                    return CanRankUpGearError.None;
                }
            }
        }

        public bool CanRecycleGear(Gear gear)
        {
            // Equipped gear is the only case refused.
            if (gear.IsEquipped)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rewards the recycle results to the player's resources and removes the gear from the stash.
        /// </summary>
        public void RecycleGear(Gear gear, GearRecycleResults recycleResults)
        {
            if (!CanRecycleGear(gear))
            {
                throw new Exception("Trying to recycle a gear that cannot be recycled!");
            }

            // Rewards are paid before the gear leaves the stash. An equipped gear throws above and
            // does neither.
            recycleResults.RewardResourcesPack(Resources);
            Stash.RemoveStuffFromStash(gear);
        }

        public MightyResourcesPack Resources { get { return m_resources; } }
        public MightyPlayerExperience Experience { get { return m_experience; } }

        public void RegisterSkillChangedWatcher(System.Action watcher)
        {
            if (!m_skillChangedListener.Contains(watcher))
            {
                m_skillChangedListener.Add(watcher);
            }
        }

        public void UnregisterSkillChangedWatcher(System.Action watcher)
        {
            // Removing a watcher that was never registered does nothing.
            if (m_skillChangedListener.Contains(watcher))
            {
                m_skillChangedListener.Remove(watcher);
            }
        }

        public void NotifySkillChanged()
        {
            // The watchers are copied first, so watchers added or removed during notification
            // only take effect from the next notification.
            System.Action[] listeners = m_skillChangedListener.ToArray();
            for (int i = 0, listenerCount = listeners.Length; i < listenerCount; ++i)
            {
                listeners[i]();
            }
        }

        /************************************** Story Progression *****************************************/
        /// <summary>
        /// Unlock a new Story Castle
        /// </summary>
        public string UnlockStoryCastle(CastleData castleData)
        {
            // Creates difficulty entries keyed 0, 1 and 2. GetStoryDifficultyProgressionData later
            // reaches these by casting StoryCastleDifficulty to byte. The monitor is notified only
            // after the entries exist.
            string castleId = castleData.Guid;

            // Generate new progression
            MightyStoryCastleProgressionData castleProgression = new MightyStoryCastleProgressionData(castleData.Guid);
            m_storyProgression.m_CastleProgressionData.Add(castleId, castleProgression);

            // Generate Difficulty
            for (byte i = 0; i < 3; ++i)
            {
                MightyStoryCastleDifficultyProgressionData difficultyProgression = new MightyStoryCastleDifficultyProgressionData();
                castleProgression.m_CastleDifficultyProgressionData.Add(i, difficultyProgression);
            }

            SingletonMonoBehaviour<MightyGlobalData>.Instance.ProgressionMonitor.NotifyProgression(TrackedProgressionValue.CastleReached, castleId, true);
            return castleId;
        }

        public bool IsStoryCastleUnlocked(string castleId)
        {
            return m_storyProgression.m_CastleProgressionData.ContainsKey(castleId);
        }

        /// <summary>
        /// Unlock the specified quest for a castle difficulty
        /// </summary>
        public void UnlockStoryQuest(string castleId, StoryCastleDifficulty castleDifficulty, int questIndex)
        {
            // The castle map is indexed directly here and in the following quest methods, so the
            // castle must already be unlocked. GetStoryCastleObjectivesCompletedCount is the only
            // one that checks first.
            MightyStoryCastleDifficultyProgressionData difficultyProgressionData = GetStoryDifficultyProgressionData(castleId, castleDifficulty);

            difficultyProgressionData.SetQuestUnlocked(questIndex);
        }

        /// <summary>
        /// Complete the specified quest for a castle difficulty
        /// </summary>
        public void CompleteStoryQuest(string castleId, StoryCastleDifficulty castleDifficulty, int questIndex)
        {
            MightyStoryCastleDifficultyProgressionData difficultyProgressionData = GetStoryDifficultyProgressionData(castleId, castleDifficulty);

            difficultyProgressionData.SetQuestCompleted(questIndex);
        }

        public bool IsStoryQuestUnlocked(string castleId, StoryCastleDifficulty castleDifficulty, int questIndex)
        {
            MightyStoryCastleDifficultyProgressionData difficultyProgressionData = GetStoryDifficultyProgressionData(castleId, castleDifficulty);

            return difficultyProgressionData.IsQuestUnlocked(questIndex);
        }

        public bool IsStoryQuestCompleted(string castleId, StoryCastleDifficulty castleDifficulty, int questIndex)
        {
            MightyStoryCastleDifficultyProgressionData difficultyProgressionData = GetStoryDifficultyProgressionData(castleId, castleDifficulty);

            return difficultyProgressionData.IsQuestCompleted(questIndex);
        }

        public bool IsStoryQuestObjectiveUnlocked(string castleId, StoryCastleDifficulty castleDifficulty, int questIndex, int objectiveIndex)
        {
            MightyStoryCastleDifficultyProgressionData difficultyProgressionData = GetStoryDifficultyProgressionData(castleId, castleDifficulty);

            // Returns the objective's completed bit through IsObjectiveComplete.
            return difficultyProgressionData.IsObjectiveComplete(questIndex, objectiveIndex);
        }

        public void SetStoryQuestObjectiveUnlocked(string castleId, StoryCastleDifficulty castleDifficulty, int questIndex, int objectiveIndex)
        {
            MightyStoryCastleDifficultyProgressionData difficultyProgressionData = GetStoryDifficultyProgressionData(castleId, castleDifficulty);

            difficultyProgressionData.SetObjectiveComplete(questIndex, objectiveIndex);
        }

        public float GetStoryCastleDifficultyProgression(string castleId, StoryCastleDifficulty castleDifficulty)
        {
            MightyStoryCastleDifficultyProgressionData difficultyProgressionData = GetStoryDifficultyProgressionData(castleId, castleDifficulty);

            return GetStoryCastleDifficultyProgression(difficultyProgressionData);
        }

        public int GetStoryCastleObjectivesCompletedCount(string castleId, StoryCastleDifficulty castleDifficulty)
        {
            int objectivesCompletedCount = 0;

            // A locked castle yields 0. Otherwise the count sums every quest, up to c_nbQuest
            // times c_nbObjective objectives.
            if (IsStoryCastleUnlocked(castleId))
            {
                MightyStoryCastleDifficultyProgressionData castleDifficultyData = GetStoryDifficultyProgressionData(castleId, castleDifficulty);

                for (int i = 0; i < MightyStoryCastleDifficultyProgressionData.c_nbQuest; ++i)
                {
                    objectivesCompletedCount += castleDifficultyData.GetObjectivesCompletedCount(i);
                }
            }

            return objectivesCompletedCount;
        }

        private MightyStoryCastleProgressionData GetStoryCastleProgressionData(string castleId)
        {
            return m_storyProgression.m_CastleProgressionData[castleId];
        }

        private MightyStoryCastleDifficultyProgressionData GetStoryDifficultyProgressionData(string castleId, StoryCastleDifficulty castleDifficulty)
        {
            MightyStoryCastleProgressionData castleProgressionData = GetStoryCastleProgressionData(castleId);
            MightyStoryCastleDifficultyProgressionData difficultyProgressionData = castleProgressionData.m_CastleDifficultyProgressionData[(byte)castleDifficulty];

            return difficultyProgressionData;
        }

        // Per castle
        private float GetStoryCastleProgression(MightyStoryCastleProgressionData castleProgressionData)
        {
            // Averages the difficulty fractions, and a castle with no difficulty entries counts as
            // fully done. Example: difficulties at 0.4, 0.6 and 0.5 give 1.5 / 3 = 0.5.
            int castleDifficultyProgressionCount = castleProgressionData.m_CastleDifficultyProgressionData.Count;

            if (castleDifficultyProgressionCount == 0)
            {
                return 1;
            }

            float progressionSum = 0.0f;

            var enumerator = castleProgressionData.m_CastleDifficultyProgressionData.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var currentKeyValuePair = enumerator.Current;
                progressionSum += GetStoryCastleDifficultyProgression(currentKeyValuePair.Value);
            }

            return progressionSum / (float)castleDifficultyProgressionCount;
        }

        // Per Difficulty
        private float GetStoryCastleDifficultyProgression(MightyStoryCastleDifficultyProgressionData castleDifficultyProgressionData)
        {
            float progression = 0.0f;
            int questCount = MightyStoryCastleDifficultyProgressionData.c_nbQuest;
            int objectiveCount = MightyStoryCastleDifficultyProgressionData.c_nbObjective;

            // Only unlocked quests contribute, and the divisor always covers every quest. Example:
            // one unlocked quest with two objectives done gives 2 / (5 × 3) ≈ 0.133.
            for (int i = 0; i < questCount; i++)
            {
                if (castleDifficultyProgressionData.IsQuestUnlocked(i) == true)
                {
                    for (int j = 0; j < objectiveCount; j++)
                    {
                        progression += castleDifficultyProgressionData.IsObjectiveComplete(i, j) == true ? 1 : 0;
                    }
                }
            }

            return (float)progression / (float)(questCount * objectiveCount);
        }

        public RewardPackCollection RewardPacks { get { return m_rewardPacks; } }
        public MightyPlayerTutorialProgression TutorialProgression { get { return m_tutorialProgression; } }
        public DropTableProgression DropTableProgression { get { return m_dropTableProgression; } }
        public GachaProgression GachaProgression { get { return m_gachaProgression; } }

		public override SavableData GetSavableObject()
		{
            // Empty skill slots are skipped, so positions compact on reload. A skill in slot 2
            // behind an empty slot 1 comes back in slot 1.
            m_profileData.m_skillsId.Clear();
            for (int i = 0; i < m_equippedSkills.Length; ++i)
            {
                if (m_equippedSkills[i] != null)
                {
                    m_profileData.m_skillsId.Add(m_equippedSkills[i].Guid);
                }
            }
            // The snapshot refers to the live objects rather than copies, except for the two
            // lists, which are cleared and refilled.
            m_profileData.m_stash = m_stash;
            m_profileData.m_resources = m_resources;
            m_profileData.m_experience = m_experience;
            m_profileData.m_storyProgressionData = m_storyProgression;
            m_profileData.m_rewardPacks.Clear();
            m_profileData.m_rewardPacks.AddRange(RewardPacks);
            m_profileData.m_levelDescriptor = LevelDescriptor;
            m_profileData.m_tutorialProgression = TutorialProgression;
            m_profileData.m_dropTableProgression = DropTableProgression;
            m_profileData.m_gachaProgression = GachaProgression;
            return m_profileData;
        }

        /// <summary>
        /// Setup the savable object.
        /// </summary>
        public override void SetupFromSavableObject(SavableData source)
        {
            PlayerProfileData playerProfileData = (PlayerProfileData)source;

            // All slots are cleared first, so slots beyond the saved IDs come back empty. Each ID
            // is then resolved to a SkillData through the asset database.
            Array.Clear(m_equippedSkills, 0, MightyEquippedSkillsCount);
            for (int i = 0; i < playerProfileData.m_skillsId.Count; ++i)
            {
                SkillData skillData = (SkillData)global::MightyDatabase<string, string, MightyScriptableObject>.GetAsset(playerProfileData.m_skillsId[i], "Data/AssetDatabase");
                m_equippedSkills[i] = skillData;
            }
            m_stash = playerProfileData.m_stash;
            // Gear data is refreshed as soon as the loaded stash is installed.
            m_stash.UpdateAllGears();
            m_resources = playerProfileData.m_resources;
            m_storyProgression = playerProfileData.m_storyProgressionData;
            m_experience = playerProfileData.m_experience;
            m_rewardPacks.Clear();
            m_rewardPacks.AddRange(playerProfileData.m_rewardPacks);
            m_tutorialProgression = playerProfileData.m_tutorialProgression;
            m_dropTableProgression = playerProfileData.m_dropTableProgression;
            m_gachaProgression = playerProfileData.m_gachaProgression;
            LevelDescriptor = playerProfileData.m_levelDescriptor;
            // A save may carry no level descriptor. OnLoad runs only when one exists.
            if (LevelDescriptor != null)
            {
                LevelDescriptor.OnLoad();
            }
        }

        public void Initialize()
        {
            m_tutorialProgression.Initialize();
        }
		public override void OnSaveStarted (string path, bool fileExist)
		{
		}
		public override void OnSaveEnded (string path, bool fileExist, SavableData objectToSave)
		{
			// Offline saves stop here, and the online profile is not touched.
			if (OnlineMainProcess.Instance.IsOnline == false)
			{
				return;
			}

			MightyOnlineProfile onlneProfile = OnlineProfile;

			if (onlneProfile != null)
			{
				// The online profile is built from the same snapshot that was just written, then
				// committed.
				onlneProfile.FromPlayerProfile(this, (PlayerProfileData)objectToSave);
				onlneProfile.Commit();
			}
		}

		public MightyOnlineProfile OnlineProfile
		{
			get
			{
				// Reading through OnlineMainProcess also switches that profile to auto-update.
				return OnlineMainProcess.Instance.PlayerProfile;
			}

		}
    }
}
