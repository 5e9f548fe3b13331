/*
 * Stores the reward assets for each level, indexed by level, and passes each fired reward on to
 * whatever currency, skill or game-mode callbacks are currently registered. Callers register
 * callbacks, call GetRewards or GetAllRewards, then call ClearWatchers. Initialize must run first,
 * because each reward reaches the Provide methods only through the back-reference it sets.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WelroLor
{
	public sealed class MightyLevelUpsData : MightyScriptableObject
	{
		[SerializeField]
		public MightyLevelUpData[] LevelUpsData;

		/// <summary>
		/// These are runtime-only callback lists and are not stored with the asset.
		/// </summary>
		[System.NonSerialized]
		private List<GetCurrencyReward> m_CurrencyRewardWatchers = new List<GetCurrencyReward>();
		[System.NonSerialized]
		private List<GetSkillReward> m_SkillRewardWatchers = new List<GetSkillReward>();
		[System.NonSerialized]
		private List<GetGameModeReward> m_GameModeRewardWatchers = new List<GetGameModeReward>();

		public void Initialize()
		{
			SetReferenceInRewards();
		}
		# region Watchers handlings
		public void RegisterCurrencyRewardWatcher(GetCurrencyReward watcher)
		{
			m_CurrencyRewardWatchers.Add(watcher);
		}

		public void RegisterSkillRewardWatcher(GetSkillReward watcher)
		{
			m_SkillRewardWatchers.Add(watcher);
		}

		public void RegisterGameModeRewardWatcher(GetGameModeReward watcher)
		{
			m_GameModeRewardWatchers.Add(watcher);
		}

		public void ClearWatchers()
		{
			m_CurrencyRewardWatchers.Clear();
			m_SkillRewardWatchers.Clear();
			m_GameModeRewardWatchers.Clear();
		}

		public void ProvideCurrencyReward(int level, MightyCurrencyType currencyType, uint currencyQuantity)
		{
			for (int i = m_CurrencyRewardWatchers.Count, j = 0; j < i; j++)
			{
				m_CurrencyRewardWatchers[j](level, currencyType, currencyQuantity);
			}
		}

		public void ProvideSkillReward(int level, SkillData skillData)
		{
			for (int i = m_SkillRewardWatchers.Count, j = 0; j < i; j++)
			{
				m_SkillRewardWatchers[j](level, skillData);
			}
		}

		public void ProvideGameModeReward(int level, GameModeId gameModeId)
		{
			for (int i = m_GameModeRewardWatchers.Count, j = 0; j < i; j++) {
				m_GameModeRewardWatchers[j](level, gameModeId);
			}
		}
		# endregion
		# region LevelUps
		/// <summary>
		/// Every index goes through GetRewards. An index whose entry is null or empty therefore
		/// reports the nearest earlier non-null entry again, under that earlier index.
		/// </summary>
		public void GetAllRewards()
		{
			for (int i = 0; i < LevelUpsData.Length; i++)
			{
				GetRewards(i);
			}
		}

		public void GetRewards(int level)
		{
			// Out-of-range levels are clamped: with 20 entries, level 50 reads entry 19 and level
			// -3 reads entry 0.
			level = Mathf.Clamp(level, 0, LevelUpsData.Length-1);
			MightyLevelUpData levelUpData = LevelUpsData[level];
			if (levelUpData != null && levelUpData.Rewards.Count > 0) {
				levelUpData.GetRewards(level);
				return;
			}

			// Fallback for a null or empty entry: walk back to the nearest earlier non-null entry,
			// even one with no rewards, and fire it with its own index. If level 7 is empty and
			// level 5 is set, level 5's rewards are reported as level 5.
			for (var i = level-1; i >= 0; i--) {
				levelUpData = LevelUpsData[i];
				if (levelUpData != null) {
					levelUpData.GetRewards(i);
					return;
				}
			}
		}
		# endregion
		# region LevelUps rewards reference system

		private void SetReferenceInRewards()
		{
			for (int i=0; i<LevelUpsData.Length; i++)
			{
				MightyLevelUpData levelUpData = LevelUpsData[i];

				if (levelUpData == null)
				{
					continue;
				}
				
				List<MightyLevelUpRewardData> rewardsData = levelUpData.Rewards;

				for (int j = rewardsData.Count, k = 0; k < j; k++)
				{
					rewardsData[k].MightyLevelUpDataReference = this;
				}
			}
		}
		# endregion
	}
}
