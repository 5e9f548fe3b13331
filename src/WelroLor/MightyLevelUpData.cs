/*
 * Holds one level's rewards and, given a level number, makes each reward in list order report
 * itself for that level.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WelroLor
{
	[System.Serializable]
	public class MightyLevelUpData : MightyScriptableObject
	{
		[SerializeField]
		public List<MightyLevelUpRewardData> Rewards = new List<MightyLevelUpRewardData>();
	    
		public void GetRewards(int level)
		{
			for (int i = Rewards.Count, j = 0; j < i; j++)
			{
				Rewards[j].GetReward(level);
			}
		}
	}
}
