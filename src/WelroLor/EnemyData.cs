/*
 * Holds an enemy's tuning data: movement speed, detection and attack ranges, cooldowns, attack and
 * skill lists, affliction liabilities, flags, per-stat levels and a death sound. The constructor
 * seeds a level of 1 for every GameStats value. GenerateStats turns those levels plus an offset
 * into values on a StatsComponent through EnemyGenerator.
 */
using UnityEngine;
using System;

namespace WelroLor
{
	public class EnemyData : MightyScriptableObject
	{
		public float m_maxMovementSpeed = 4f;
		public float m_hitVFXScale = 1f;
        public MightyActionData[] m_basicAttacks;
        public MightyActionData[] m_skills;
        public float m_minMoveDistance = 2f;
		public float m_detectRange = 10f;
		public float m_loseTargetRange = 12f;
		public float m_attackRange = 3f;
		public float m_attackCooldown;
		public float m_skillCooldown;
		public AfflictionLiabilitiesComponent m_AfflictionLiabilities;
		public EnemyFlag[] m_EnemyFlags;

        public EnemyStatsLevelDictionary m_statLevels;
        public EnemyData()
        {
            m_statLevels = new EnemyStatsLevelDictionary();
            // Iterating the whole enum gives every stat a key, which GenerateStats needs because
            // it indexes stats directly.
            foreach (GameStats value in Enum.GetValues(typeof(GameStats)))
                m_statLevels.Add(value, 1);
        }

        public void GenerateStats(int levelOffset, ref StatsComponent statComponent)
        {
            GenerateStats(levelOffset, m_statLevels, ref statComponent);
        }

        /// <summary>
        /// Each stat's level is shifted by levelOffset, so STR level 1 with offset 4 asks
        /// EnemyGenerator for STR at level 5. Only the six stats listed here are written.
        /// </summary>
        public static void GenerateStats(int levelOffset, EnemyStatsLevelDictionary statLevels, ref StatsComponent statComponent)
        {
            // EnemyGenerator is initialized before any GetStat call.
            EnemyGenerator.Initialize();
            statComponent.STR = EnemyGenerator.GetStat(GameStats.STR, statLevels[GameStats.STR] + levelOffset);
            statComponent.CHC = EnemyGenerator.GetStat(GameStats.CHC, statLevels[GameStats.CHC] + levelOffset);
            statComponent.CHD = EnemyGenerator.GetStat(GameStats.CHD, statLevels[GameStats.CHD] + levelOffset);
            statComponent.HP = EnemyGenerator.GetStat(GameStats.HP, statLevels[GameStats.HP] + levelOffset);
            statComponent.DEF = EnemyGenerator.GetStat(GameStats.DEF, statLevels[GameStats.DEF] + levelOffset);
            statComponent.BLOCK = EnemyGenerator.GetStat(GameStats.BLOCK, statLevels[GameStats.BLOCK] + levelOffset);
        }

        [Header("Audio")]
        public SoundData m_SoundDeath;
	}
}
