using System;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Tunables of the tutorials, one asset loaded by MightyTutorialManager from Resources as
    /// "Tutorials/TutorialsData".
    /// </summary>
    public class MightyTutorialsData : ScriptableObject
    {
        /// <summary>
        /// Assets shared by every tutorial.
        /// </summary>
        [Serializable]
        public class CommonData
        {
            // Instantiated once under the tutorial manager; holds a MightyTutorialButton.
            public GameObject TutorialButtonPrefab;
        }

        /// <summary>
        /// The castle and quest the dungeon-selection tutorial points at.
        /// </summary>
        [Serializable]
        public class DungeonSelectionData
        {
            public int CastleIndex;
            public int QuestIndex;
        }

        /// <summary>
        /// The first dungeon: the level played (castle and quest), the inactivity after which a
        /// hint shows, the ids of the scripted first enemy and boss, how long the dodge of the boss
        /// attack lasts, the affliction that resets the cooldowns and the rewards' source.
        /// </summary>
        [Serializable]
        public class FirstDungeonData
        {
            public CastleData Castle;
            public byte QuestIndex;
            public float MaximumInactivity = 5.0f;
            public ushort FirstEnemyId;
            public ushort BossId;
            public float DodgeAnimationDuration = 1.0f;
            public AfflictionData CooldownResetAffliction;
            public RewardSource RewardSourceGUID;
        }

        /// <summary>
        /// The inventory slot the equip tutorial highlights.
        /// </summary>
        [Serializable]
        public class InventoryEquipData
        {
            public int WeaponIndex;
        }

        /// <summary>
        /// The quest and inventory slot the upgrade tutorial uses.
        /// </summary>
        [Serializable]
        public class InventoryUpgradeData
        {
            public int QuestIndex;
            public int WeaponIndex;
        }

        public CommonData Common = new CommonData();
        public DungeonSelectionData Primary_DungeonSelection = new DungeonSelectionData();
        public FirstDungeonData Primary_FirstDungeon = new FirstDungeonData();
        public InventoryEquipData Primary_InventoryEquip = new InventoryEquipData();
        public InventoryUpgradeData Primary_InventoryUpgrade = new InventoryUpgradeData();
    }
}
