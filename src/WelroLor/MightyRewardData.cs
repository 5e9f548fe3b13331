/*
 * Defines level-up rewards that, when asked for a level, forward their content to the owning
 * MightyLevelUpsData, which passes it on to registered callbacks. The owner is assigned at runtime
 * by its Initialize, so GetReward depends on that having run.
 */
using System;

namespace WelroLor
{
	[Serializable]
	public abstract class LevelUpRewardData : MightyScriptableObject
	{
		public abstract void GetReward(int level);
	}
    
	[Serializable]
	public abstract class MightyLevelUpRewardData : LevelUpRewardData
	{
		/// <summary>
		/// This field is not serialized, so it is null until assigned at runtime.
		/// </summary>
		[System.NonSerialized]
		public MightyLevelUpsData MightyLevelUpDataReference;
	}

	[Serializable]
	public sealed class MightySkillRewardData : MightyLevelUpRewardData
	{
		public SkillData SkillData;

		public override void GetReward(int level)
		{
			MightyLevelUpDataReference.ProvideSkillReward(level, SkillData);
		}
	}

	[Serializable]
	public sealed class WelroLorModeRewardData : MightyLevelUpRewardData
	{
		public GameModeId GameModeId;

		public override void GetReward(int level)
		{
			MightyLevelUpDataReference.ProvideGameModeReward(level, GameModeId);
		}
	}
    
	[Serializable]
	public sealed class MightyCurrencyRewardData : MightyLevelUpRewardData
	{
		public MightyCurrencyType CurrencyType;
		public uint CurrencyQuantity;

		public override void GetReward(int level)
		{
			MightyLevelUpDataReference.ProvideCurrencyReward(level, CurrencyType, CurrencyQuantity);
		}
	}
}
