using System;
using System.Collections.Generic;

namespace WelroLor
{
    /// <summary>
    /// The player's drop table state kept in the profile: per table ID, the counters of the entries
    /// with a daily rule (MightyDropTable.Save writes them, LoadFromSave reads them back).
    /// </summary>
    [Serializable]
    public class DropTableProgression
    {
        private Dictionary<string, DropTableSavedData> m_dropTables = new Dictionary<string, DropTableSavedData>();

        /// <summary>
        /// The saved state of a table, or null when nothing was saved for it.
        /// </summary>
        public DropTableSavedData GetDropTableSavedData(string dropTableId)
        {
            DropTableSavedData savedData;
            if (dropTableId == null || m_dropTables == null || !m_dropTables.TryGetValue(dropTableId, out savedData))
            {
                return null;
            }
            return savedData;
        }

        /// <summary>
        /// Stores the current counters and times of one entry of a table.
        /// </summary>
        public void SaveData(string dropTableId, DropDescription description)
        {
            if (dropTableId == null || description == null)
            {
                return;
            }

            if (m_dropTables == null)
            {
                m_dropTables = new Dictionary<string, DropTableSavedData>();
            }

            DropTableSavedData savedData;
            if (!m_dropTables.TryGetValue(dropTableId, out savedData))
            {
                savedData = new DropTableSavedData();
                m_dropTables.Add(dropTableId, savedData);
            }

            savedData.SaveDescription(description);
        }
    }
}
