/*
 * Answers level-up questions by briefly registering callbacks on a shared MightyLevelUpsData,
 * asking it to fire one level's or every level's rewards, then clearing the callbacks. Results
 * reach callers in one of three ways: through lists and arrays the caller owns, through fields
 * that hold state only for one call, or through direct edits to the global player profile followed
 * by a save. It also keeps two lists of menu-transition callbacks and calls them when the level-up
 * menu is shown or hidden.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	public sealed class MightyLevelUpManager
	{
		public MightyLevelUpManager(MightyLevelUpsData mightyLevelUpsData)
		{
			m_levelUpsData = mightyLevelUpsData;
			// Initialize gives every reward a back-reference to this data object, which rewards
			// need in order to report themselves when fired.
			m_levelUpsData.Initialize();
		}

		/// <summary>
		/// Fills the caller's outputs with what the level grants and does not touch the profile.
		/// currencies needs at least CurrencyCount entries, indexed by currency type, and rewards
		/// of the same type add up: two Soft rewards of 50 and 25 give 75.
		/// </summary>
		public void GetLevelUpRewards(int level, uint[] currencies, List<SkillData> skills, List<GameModeId> gameModes)
		{
			for (int i = MightyResourcesPack.CurrencyCount - 1; i >= 0; i--)
			{
				currencies[i] = 0;
			}
			skills.Clear();
			gameModes.Clear();

			m_levelUpsData.RegisterCurrencyRewardWatcher((int _level, MightyCurrencyType currencyType, uint currencyQuantity) =>
			{
				currencies[(int)currencyType] += currencyQuantity;
			});

			m_levelUpsData.RegisterSkillRewardWatcher((int _level, SkillData skillData) =>
			{
				skills.Add(skillData);
			});
            
			m_levelUpsData.RegisterGameModeRewardWatcher((int _level, GameModeId gameModeId) =>
			{
				gameModes.Add (gameModeId);
			});

			m_levelUpsData.GetRewards(level);
			// The watcher lists belong to the shared data object, so they must be cleared here or
			// these lambdas would run again on the next query.
			m_levelUpsData.ClearWatchers();
		}

		/// <summary>
		/// Applies the level's rewards to the global profile and then saves it. Game-mode rewards
		/// are not watched here, so they change nothing.
		/// </summary>
		public void SaveLevelUpRewards(int level)
		{
			m_levelUpsData.RegisterCurrencyRewardWatcher(RewardCurrency);
			m_levelUpsData.RegisterSkillRewardWatcher(UnlockSkill);
			
			m_levelUpsData.GetRewards(level);
			m_levelUpsData.ClearWatchers();
			SaveRewards();
		}
		
		public void ShowLevelUpMenu(int level)
		{
			InitializeContent(level);
			OnLevelUpMenuAppeared();        
		}

		public void HideLevelUpMenu()
		{
			OnLevelUpMenuHidden();
		}

		private void RewardCurrency(int level, MightyCurrencyType currencyType, uint currencyQuantity)
		{
			MightyPlayerProfile PlayerProfile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
			PlayerProfile.Resources.AddCurrency(currencyType, currencyQuantity);
		}

		/// <summary>
		/// Puts the skill into the first empty equipped slot and tracks the equip. If every slot is
		/// full, the skill is neither equipped nor tracked.
		/// </summary>
		private void UnlockSkill(int level, SkillData skillData)
		{
			MightyPlayerProfile PlayerProfile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
			SkillData[] equippedSkills = PlayerProfile.EquippedSkills;
			for (int i = 0; i < equippedSkills.Length; i++)
			{
				if (equippedSkills[i] == null)
				{
					equippedSkills[i] = skillData;
					MightyTrackingManager.SkillEquipEvent(skillData.Name, skillData.m_level);
					break;
				}
			}
		}

		private void SaveRewards()
		{
			MightyPlayerProfile PlayerProfile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
			PlayerProfile.IsDirty = true;
			SingletonMonoBehaviour<SaveManager>.Instance.Save(PlayerProfile);
		}

		// used by the levelUp menu
		public void GetSkills (ref List<RichSkillData> skillsData)
		{
			// AddSkillData has the fixed watcher signature, so it reaches the caller's list
			// through this field. The field is set only while the rewards fire and is reset to
			// null afterwards.
			m_skillsDataReference = skillsData;
			m_skillsDataReference.Clear();
            
			m_levelUpsData.RegisterSkillRewardWatcher(AddSkillData);
			m_levelUpsData.GetAllRewards();
			m_levelUpsData.ClearWatchers();
            
			m_skillsDataReference = null;
		}

		// used by the levelUp menu
		private void AddSkillData (int level, SkillData skillData)
		{
			RichSkillData richSkillData;
			richSkillData = new RichSkillData();
			richSkillData.UnlockLevel = level;
			richSkillData.SkillData = skillData;
			m_skillsDataReference.Add(richSkillData);
		}

		public bool HasUnlockedSkill(int level)
		{
			// The flag starts false and MarkSkillUnlocked sets it if the level fires any skill
			// reward.
			m_hasUnlockedRewards = false;
			m_levelUpsData.RegisterSkillRewardWatcher(MarkSkillUnlocked);
			m_levelUpsData.GetRewards(level);
			m_levelUpsData.ClearWatchers();
			return m_hasUnlockedRewards;
		}

		private void MarkSkillUnlocked (int level, SkillData skillData)
		{
			m_hasUnlockedRewards = true;
		}

		// used by the levelUp menu
		// if no levelUp data about GameMode found unlockLevel == int.MaxValue
		public RichGameModeData GetGameMode(GameModeId gameModeId)
		{
			m_gameModeData = new RichGameModeData {
				UnlockLevel = int.MaxValue,
				GameModeId = gameModeId
			};
			m_levelUpsData.RegisterGameModeRewardWatcher(AddGameModeData);
			m_levelUpsData.GetAllRewards();
			m_levelUpsData.ClearWatchers();
			return m_gameModeData;
		}

		// used by the levelUp menu
		private void AddGameModeData(int level, GameModeId gameModeId)
		{
			// Levels are scanned in ascending index order and each match overwrites the result, so
			// the last level to report wins. A mode granted at levels 2 and 6 gives UnlockLevel 6.
			if (m_gameModeData.GameModeId == gameModeId) {
				m_gameModeData = new RichGameModeData {
					UnlockLevel = level,
					GameModeId = gameModeId
				};
			}
		}

		private void InitializeContent(int level)
		{
		}
        
		public void RegisterLevelUpMenuAppearedWatcher(OnLevelUpMenuTransitionCompleted watcher)
		{
			m_levelUpMenuAppearedWatchers.Add(watcher);
		}

		public void RegisterLevelUpMenuHiddenWatcher(OnLevelUpMenuTransitionCompleted watcher)
		{
			m_levelUpMenuHiddenWatchers.Add(watcher);
		}

		public void UnregisterLevelUpMenuAppearedWatcher(OnLevelUpMenuTransitionCompleted watcher)
		{
			m_levelUpMenuAppearedWatchers.Remove(watcher);
		}

		public void UnregisterLevelUpMenuHiddenWatcher(OnLevelUpMenuTransitionCompleted watcher)
		{
			m_levelUpMenuHiddenWatchers.Remove(watcher);
		}

		public void ClearWatchers ()
		{
			m_levelUpMenuAppearedWatchers.Clear();
			m_levelUpMenuHiddenWatchers.Clear();
		}

		private void OnLevelUpMenuAppeared()
		{
			// The count is read once before the loop, so a watcher added during notification is
			// not called in this pass.
			for (int i = m_levelUpMenuAppearedWatchers.Count, j = 0; j < i; j++)
			{
				m_levelUpMenuAppearedWatchers[j]();
			}
		}

		private void OnLevelUpMenuHidden()
		{
			for (int i = m_levelUpMenuHiddenWatchers.Count, j = 0; j < i; j++)
			{
				m_levelUpMenuHiddenWatchers[j]();
			}
		}
        
		/// <summary>
		/// Pairs a skill with the level index that granted it, for use by the menu.
		/// </summary>
		public struct RichSkillData
		{
			public int UnlockLevel;
			public SkillData SkillData;
		}
        
		public struct RichGameModeData {
			public int UnlockLevel;
			public GameModeId GameModeId;
		}
		private List<RichSkillData> m_skillsDataReference;
		private RichGameModeData m_gameModeData;

		private MightyLevelUpsData m_levelUpsData;
		private bool m_hasUnlockedRewards;
        
		/// <summary>
		/// Menu watchers stay until they are unregistered or ClearWatchers runs. Reward watchers,
		/// by contrast, are cleared after each query.
		/// </summary>
		private List<OnLevelUpMenuTransitionCompleted> m_levelUpMenuAppearedWatchers = new List<OnLevelUpMenuTransitionCompleted>();
		private List<OnLevelUpMenuTransitionCompleted> m_levelUpMenuHiddenWatchers = new List<OnLevelUpMenuTransitionCompleted>();
	}
}
