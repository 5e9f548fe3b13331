using System;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Defines the Serializable Story progression data
    /// </summary>
    [Serializable]
    public class MightyStoryProgressionData
    {
        // keep order if you add stuff
        // CastleGuid <SerializableStoryCastleProgression>
        public SerializableDictionary<string, MightyStoryCastleProgressionData> m_CastleProgressionData = new SerializableDictionary<string, MightyStoryCastleProgressionData>();
    }

    /// <summary>
    /// Two entries are equal when their castle ids are equal, whatever their difficulty data. Only
    /// Equals is overridden, not GetHashCode.
    /// </summary>
    [Serializable]
    public class MightyStoryCastleProgressionData : IEquatable<MightyStoryCastleProgressionData>
    {
        public string m_castleId;
        public SerializableDictionary<byte, MightyStoryCastleDifficultyProgressionData> m_CastleDifficultyProgressionData = new SerializableDictionary<byte, MightyStoryCastleDifficultyProgressionData>();

        public MightyStoryCastleProgressionData(string id)
        {
            m_castleId = id;
        }

        public bool Equals(MightyStoryCastleProgressionData other)
        {
            return (other != null) && (m_castleId == other.m_castleId);
        }
    }

    /// <summary>
    /// Quest and objective state for one difficulty, packed 5 bits per quest into one int: 5 quests
    /// use bits 0 to 24.
    /// </summary>
    [Serializable]
    public class MightyStoryCastleDifficultyProgressionData
    {
        public const int c_nbQuest = 5;
        public const int c_nbObjective = 3;

        /// <summary>
        /// Bit layout per quest: base bit is unlocked, +1 completed, +2 to +4 the three objectives.
        /// Example: quest 2 objective 1 is bit 2*5+2+1 = 13.
        /// </summary>
        private const int c_QuestLength = 5;
        /// <summary>
        /// Serialized as a plain int, so changing c_QuestLength or the bit order changes how
        /// existing saves are read.
        /// </summary>
        public int m_progressionData = 0x00000000;
        
        /*
         * Bit Description
         * UserBitfield is a bitfield that indicate both Unlock, Complete and Objective complete Status in each quest
         * Each quest has 5 bit,
         * - Unlock, indicate that the quest is unlocked, debloqued and playable after the gameplay
         * - Completed, indicate that the quest was pass ready to the next one, have been finish during the gameplay
         * - Three objective, indicate for each objective if the user has succeded to perform it. Objective could be for example, 
         * finish with all the character alive
         */

        public void Initialize()
        {
            m_progressionData = 0;
        }

        private void SetOneAt(int index)
        {
            int m_byteValue = 0x1 << index;
            m_progressionData |= m_byteValue;
        }

		public static string GetDisplayBitField(int source)
		{
			return Convert.ToString(source, 2);
		}

        private void SetZeroAt(int index)
        {
            int m_byteValue = 0x1 << index;
            // Subtracts only when the bit is set, so the other bits are never affected.
            if ((m_progressionData & m_byteValue) > 0)
            {
                m_progressionData -= m_byteValue;
            }
        }

        private bool GetValueAt(int index)
        {
            int m_byteValue = 0x1 << index;
            // Tests with > 0, which fails for bit 31 because it makes the int negative; the
            // current layout stops at bit 24.
            return (m_progressionData & m_byteValue) > 0;
        }
        public void SetQuestUnlocked(int questIndex)
        {
            SetOneAt(questIndex * c_QuestLength);
        }

        public bool IsQuestUnlocked(int questIndex)
        {
            return GetValueAt(questIndex * c_QuestLength);
        }

        public void SetQuestCompleted(int questIndex)
        {
            SetOneAt(questIndex * c_QuestLength + 1);
        }

        public bool IsQuestCompleted(int questIndex)
        {
            return GetValueAt(questIndex * c_QuestLength + 1);
        }

        public void SetObjectiveComplete(int questIndex, int objectiveIndex)
        {
            // objectiveIndex must be 0 to 2; larger values land in the next quest's bits.
            SetOneAt(questIndex * c_QuestLength + 2 + objectiveIndex);
        }

        public bool IsObjectiveComplete(int questIndex, int objectiveIndex)
        {
            return GetValueAt(questIndex * c_QuestLength + 2 + objectiveIndex);
        }

        public int GetObjectivesCompletedCount(int questIndex)
        {
            int objectivesCompleted = 0;

            for (int objectiveIndex = 0; objectiveIndex < c_nbObjective; ++objectiveIndex)
            {
                if (IsObjectiveComplete(questIndex, objectiveIndex))
                {
                    ++objectivesCompleted;
                }
            }

            return objectivesCompleted;
        }
    }


}
