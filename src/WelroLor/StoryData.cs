/*
 * Holds story mode's ordered castle list and works out which level follows a given one. Initialize
 * must run after the list is filled, because it builds the castle-id lookup that GetNextLevel
 * needs. Moving on goes to the next quest in the castle, or to quest 0 of the next castle, at the
 * highest difficulty the player has unlocked up to the current one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public class StoryData
    {
        private bool m_isInitialized;

        public StoryData()
        {
        }

        private List<CastleData> m_castleList = new List<CastleData>(); 	// List of all CastleData objects
        public List<CastleData> CastleList
        {
            get { return m_castleList; }
        }

        private Dictionary<string, CastleData> m_mapCastleIdToCastleData = new Dictionary<string, CastleData>();

        public void Initialize()
        {
            foreach (var castle in m_castleList)
            {
                // Add throws on a repeated castle id, so ids must be unique, and Initialize can
                // run only once on a non-empty list.
                m_mapCastleIdToCastleData.Add(castle.CastleId, castle);
            }
            m_isInitialized = true;
        }

        public CastleData GetCastle(int index)
        {
            if (0 > index || m_castleList.Count <= index)
            {
                // The message shows the valid range; with an empty list it reads "[0; -1]".
                throw new ArgumentOutOfRangeException("index", "Invalid castle index : " + index.ToString() + " not in [0; " + (m_castleList.Count - 1).ToString() + "] range!");
            }

            return m_castleList[index];
        }

        public LevelDescriptor GetNextLevel(LevelDescriptor currentLevel)
        {
            if (!m_isInitialized)
            {
                throw new Exception("Not initialized!");
            }
            if (!m_mapCastleIdToCastleData.ContainsKey(currentLevel.CastleId))
            {
                Debug.LogWarning(string.Concat("Could not find a castle with id \"", currentLevel.CastleId, "\""));
                return null;
            }
            var nextLevel = GetNextLevel(m_mapCastleIdToCastleData[currentLevel.CastleId], currentLevel.QuestIndex, currentLevel.CastleDifficulty);
            if (nextLevel == null)
            {
                // At the end of the story the current level is returned, so the result is non-null
                // whenever the castle id is known.
                nextLevel = currentLevel;
            }
            return nextLevel;
        }

        public LevelDescriptor GetNextLevel(CastleData castle, byte questIndex, StoryCastleDifficulty difficulty)
        {
            if (null == castle)
            {
                return null; // There is no next castle!
            }

            ++questIndex;
            // For example, at quest 2 of a castle with 3 quests the index becomes 3, which is out
            // of range, so play moves to quest 0 of the next castle.
            if (castle.Quests.Count <= questIndex) // If it is out of range, then we are switching to the next castle
            {
                castle = GetNextCastle(castle);
                if (null == castle)
                {
                    return null; // There is no next castle, we are at the end!
                }
                questIndex = 0;
            }

            var level = new LevelDescriptor(GameModes.Story, castle, questIndex, FindHighestDifficulty(castle, difficulty), null);
            return level;
        }

        /// <summary>
        /// Gets the castle following the input one. Returns null if the input castle was the last one.
        /// </summary>
        /// <param name="currentCastle"></param>
        /// <returns></returns>
        public CastleData GetNextCastle(CastleData currentCastle)
        {
            // IndexOf gives -1 for a castle not in the list, which becomes 0, so the first castle
            // is returned if the list has any.
            var index = m_castleList.IndexOf(currentCastle);
            ++index;
            if (m_castleList.Count <= index)
            {
                return null;
            }
            return m_castleList[index];
        }

        private StoryCastleDifficulty FindHighestDifficulty(CastleData castle, StoryCastleDifficulty difficulty)
        {
            var playerProfile = MightyGlobalData.Instance.PlayerProfile;
            if (!playerProfile.IsStoryCastleUnlocked(castle.CastleId))
            {
                return StoryCastleDifficulty.NORMAL;
            }

            var index = (int)difficulty;
            // Steps down from the requested difficulty until quest 0 of the castle is unlocked at
            // that level. If none is unlocked, the index ends at -1 and the result is 0; for
            // example, a request of 2 with only 1 unlocked gives 1.
            for (; 0 <= index && !playerProfile.IsStoryQuestUnlocked(castle.CastleId, (StoryCastleDifficulty)index, 0); --index) ;
            return (StoryCastleDifficulty)Mathf.Max(0, index);
        }
    }
}
