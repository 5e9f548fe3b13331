/*
 * Holds the whole player profile as one SavableData and controls its binary layout through
 * ISerializable. GetObjectData writes the version and ten named entries, each under a key from
 * Fields with the declared type from Types. The serialization constructor reads the same keys
 * back. The last two entries are read inside try blocks, so a save that lacks them still loads
 * with fresh defaults instead of failing.
 */
using WelroLor;
using Rendavio;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

namespace WelroLor
{
    /// <summary> Profile class, holding all the player progression data. All MightyPlayerProfile subclass 
    /// will save/load their contains from this class </summary>
    [Serializable]
    public class PlayerProfileData : SavableData, ISerializable
    {
        /// <summary>
        /// These strings are the keys inside the saved file. Renaming one makes that entry
        /// unfindable in existing saves, and for the first eight entries the constructor then
        /// throws.
        /// </summary>
        private static class Fields
        {
            public const string Skill = "Skill_Ids";
            public const string Stash = "Stash";
            public const string Ressources = "Ressources";
            public const string DungeonProgression = "DungeonProgression";
            public const string PlayerExperience = "PlayerExperience";
            public const string RewardPacks = "RewardPacks";
            public const string LevelDescriptor = "LevelDescriptor";
            public const string TutorialProgression = "TutorialProgression";
            public const string DropTableProgression = "DropTableProgression";
            public const string GachaProgression = "GachaProgression";
        }

        /// <summary>
        /// Declared types used on both write and read, so a change to a field's type must be
        /// mirrored here.
        /// </summary>
        private static class Types
        {
            public static Type Skill = typeof(List<String>);
            public static Type Stash = typeof(MightyPlayerStash);
            public static Type Ressources = typeof(MightyResourcesPack);
            public static Type DungeonProgression = typeof(MightyStoryProgressionData);
            public static Type PlayerExperience = typeof(MightyPlayerExperience);
            public static Type RewardPacks = typeof(RewardPackCollection);
            public static Type LevelDescriptor = typeof(LevelDescriptor);
            public static Type TutorialProgression = typeof(MightyPlayerTutorialProgression);
            public static Type DropTableProgression = typeof(DropTableProgression);
            public static Type GachaProgression = typeof(GachaProgression);
        }

        /// <summary>
        /// Capacity 3 at construction; on load this list is replaced by the saved one.
        /// </summary>
        public List<String> m_skillsId = new List<String>(3);

        public MightyPlayerStash m_stash;

        public MightyResourcesPack m_resources;

        public MightyStoryProgressionData m_storyProgressionData;

        public MightyPlayerExperience m_experience;

        /// <summary>
        /// Only this collection and the skill list get an instance on construction; every other
        /// reference starts null until assigned.
        /// </summary>
        public RewardPackCollection m_rewardPacks = new RewardPackCollection();

        public LevelDescriptor m_levelDescriptor;

        public MightyPlayerTutorialProgression m_tutorialProgression;

        public DropTableProgression m_dropTableProgression;
        public GachaProgression m_gachaProgression;

        public PlayerProfileData()
        {
        }

        /// <summary>
        /// Reads each entry by its key. For the first eight entries, a missing key throws
        /// SerializationException and aborts the load.
        /// </summary>
        public PlayerProfileData(SerializationInfo info, StreamingContext context)
        {
            // VersionField comes from SavableData and holds the application version that
            // SaveManager stamps before writing.
            m_versionAtSave = info.GetString(VersionField);

            m_skillsId = (List<string>)info.GetValue(Fields.Skill, Types.Skill);

            m_stash = (MightyPlayerStash)info.GetValue(Fields.Stash, Types.Stash);

            m_resources = (MightyResourcesPack)info.GetValue(Fields.Ressources, Types.Ressources);

            m_storyProgressionData = (MightyStoryProgressionData)info.GetValue(Fields.DungeonProgression, Types.DungeonProgression);

            m_experience = (MightyPlayerExperience)info.GetValue(Fields.PlayerExperience, Types.PlayerExperience);

            m_rewardPacks = (RewardPackCollection)info.GetValue(Fields.RewardPacks, Types.RewardPacks);

            m_levelDescriptor = (LevelDescriptor)info.GetValue(Fields.LevelDescriptor, Types.LevelDescriptor);

            m_tutorialProgression = (MightyPlayerTutorialProgression)info.GetValue(Fields.TutorialProgression, Types.TutorialProgression);

            // SerializationInfo.GetValue throws SerializationException for a missing key, so saves
            // without this entry get a new DropTableProgression.
            try
            {
                m_dropTableProgression = (DropTableProgression)info.GetValue(Fields.DropTableProgression, Types.DropTableProgression);
            }
            catch (SerializationException)
            {
                m_dropTableProgression = new DropTableProgression();
            }

            // The same fallback applies to gacha times: a new GachaProgression whose slots all
            // read as DateTime.MinValue.
            try
            {
                m_gachaProgression = (GachaProgression)info.GetValue(Fields.GachaProgression, Types.GachaProgression);
            }
            catch (SerializationException)
            {
                m_gachaProgression = new GachaProgression();
            }
        }

        /// <summary>
        /// Writes every entry even when the field is null. The order of these AddValue calls does
        /// not matter, because reads go by key.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(VersionField, m_versionAtSave);

            info.AddValue(Fields.Skill, m_skillsId, Types.Skill);

            info.AddValue(Fields.Stash, m_stash, Types.Stash);

            info.AddValue(Fields.Ressources, m_resources, Types.Ressources);

            info.AddValue(Fields.DungeonProgression, m_storyProgressionData, Types.DungeonProgression);

            info.AddValue(Fields.PlayerExperience, m_experience, Types.PlayerExperience);

            info.AddValue(Fields.RewardPacks, m_rewardPacks, Types.RewardPacks);

            info.AddValue(Fields.LevelDescriptor, m_levelDescriptor, Types.LevelDescriptor);

            info.AddValue(Fields.TutorialProgression, m_tutorialProgression, Types.TutorialProgression);

            info.AddValue(Fields.DropTableProgression, m_dropTableProgression, Types.DropTableProgression);

            info.AddValue(Fields.GachaProgression, m_gachaProgression, Types.GachaProgression);
        }
    }
}
