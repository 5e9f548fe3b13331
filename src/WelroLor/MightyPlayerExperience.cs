using System;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Serializable class containg data about player experience.
    /// This class contains data about the current level of the player AND his current experience
    /// </summary>
    [Serializable]
    public class MightyPlayerExperience
    {
        /// <summary>
        /// player's accumulated experience
        /// toward the next level
        /// </summary>
        [UnityEngine.SerializeField]
        private uint m_currentExperience = 0;

        /// <summary>
        /// player's current Level
        /// </summary> 
        [UnityEngine.SerializeField]
        private UInt16 m_currentLevel = 1;
		
		// =============================================================================================


		/// <summary>
		/// Gets the stored experience amount.
		/// </summary>
		/// <returns> The experience amount</returns>
		public uint CurrentExperience { get { return m_currentExperience; } }

		/// <summary>
		/// Gets the current level.
		/// </summary>
		/// <returns> The current level</returns>
		public UInt16 CurrentLevel { get { return m_currentLevel; } }

		/// <summary>
		/// Needs a level of at least 1, since the table is indexed with level - 1.
		/// </summary>
		public uint ExperienceToNextLevel { get { return GetExperienceRequiredToLevelUp(CurrentLevel); }}

		/// <summary>
		/// Reads the per-level table in MightyGlobalData, so this throws if that singleton does not
		/// exist yet. Level 0 gives index -1, which throws too.
		/// </summary>
		public uint GetExperienceRequiredToLevelUp(UInt16 currentLevel)
		{
			if (!SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
			{
				throw new Exception("MightyGlobalData not created!");
			}
			return SingletonMonoBehaviour<MightyGlobalData>.Instance.ExperiencePerLevel[currentLevel -1];
		}

		/// <summary>
		/// Adds the experience amount to the accumulated experience,
		/// can also add character level if needed
		/// </summary>
		/// <returns>Always 0</returns>
		/// <param name="m_collectedExperience">Collected experience.</param>
		public uint RewardExperience(uint m_collectedExperience)
        {
            // The return value is this constant, so callers always get 0; leftover experience
            // stays in CurrentExperience.
            const uint remainderExperience = 0;

			// add new experience
            m_currentExperience += m_collectedExperience;
			
            // While we have enough experience to reach the next level,
			// reward the player with it
			while (m_currentExperience >= ExperienceToNextLevel
				&& m_currentLevel < SingletonMonoBehaviour<MightyGlobalData>.Instance.ExperiencePerLevel.Length)
			{
				// remove experience needed to level
				m_currentExperience -= ExperienceToNextLevel;

				// reward player with new level
				m_currentLevel ++;
			}
			
            return remainderExperience;
        }

        public void Reset()
        {
            m_currentExperience = 0;
            m_currentLevel = 1;
        }
    }
}
