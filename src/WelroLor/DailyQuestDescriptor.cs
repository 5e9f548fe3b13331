/*
 * Holds the settings of one daily quest and turns them into a live objective. InstaciateQuest
 * switches on m_questType and builds the matching ProgressionObjective. It gives it either
 * m_numberedTargetValue as an int or the Guid of m_ScriptableParameter, then stamps it with this
 * asset's Guid and the current Unix time. A quest type with no case logs an error and throws
 * NotImplementedException.
 */
using UnityEngine;
using System;
using Extension;

namespace WelroLor {
	[Serializable()]
	public class DailyQuestDescriptor : MightyScriptableObject {
		[SerializeField]
		public ImplementedWatcher m_questType;

		[Header("Parameters")]
		[SerializeField]
		public float  m_numberedTargetValue;
		[SerializeField]
		public MightyScriptableObject m_ScriptableParameter;

		[Header("Reward")]
		[SerializeField]
		public ProgressionReward m_questReward;

		public ProgressionObjective InstaciateQuest() {
			ProgressionObjective progressionObjective = null;
			
			switch (m_questType)
			{
			case ImplementedWatcher.Complete_X_Quest_Objective:
				// The cast truncates toward zero, so a target of 2.9 becomes 2.
				progressionObjective = new Complete_X_Quest_Objective() 
				{	TargetValue = (int)m_numberedTargetValue };
				break;
			
			case ImplementedWatcher.UnlockSpecifiqueCastle:
				// Only this case reads m_ScriptableParameter; every other case reads
				// m_numberedTargetValue.
				progressionObjective = new Reache_Castle_Objective (m_ScriptableParameter.Guid);
				break;
				
			case ImplementedWatcher.LevelUp_X_Item:
				progressionObjective = new LevelUp_X_Item() 
				{TargetValue = (int)m_numberedTargetValue };
				break;
				
			case ImplementedWatcher.Complete_X_QuestHardMode_Objective:
				progressionObjective = new Complete_X_QuestHardMode_Objective() 
				{TargetValue = (int)m_numberedTargetValue };
				break;				
				
			case ImplementedWatcher.UseAnySkills_X_Times:
				progressionObjective = new UseAnySkills_X_Time() 
				{	TargetValue = (int)m_numberedTargetValue };
				break;
				
			case ImplementedWatcher.Complete_X_DailyQuests:
				progressionObjective = new Complete_X_DailyQuest() 
				{	TargetValue = (int)m_numberedTargetValue };	
				break;	
			}
			
			// Stamping after the switch gives every case the same quest Guid and start time.
			if (progressionObjective != null)
			{
				progressionObjective.QuestGUID = Guid;
				progressionObjective.StartedTime = System.DateTime.Now.GetUnixEpoch();
			}
			else
			{
				Debug.LogError("no linked Objective", null);
				throw new NotImplementedException();
			}

			return progressionObjective;
		}



	}
}
