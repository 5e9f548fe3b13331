using System;
using System.Collections.Generic;

namespace WelroLor
{
    /// <summary>
    /// Saved state of one drop table: one DropDescriptionSavedData per entry, by entry ID (entries
    /// sharing an ID share their saved state).
    /// </summary>
    [Serializable]
    public class DropTableSavedData
    {
        private Dictionary<string, DropDescriptionSavedData> m_descriptions = new Dictionary<string, DropDescriptionSavedData>();

        /// <summary>
        /// The saved state of an entry, or null when it was never saved.
        /// </summary>
        public DropDescriptionSavedData GetDropDescriptionSavedData(DropDescription description)
        {
            DropDescriptionSavedData savedData;
            if (description == null || description.ID == null || !m_descriptions.TryGetValue(description.ID, out savedData))
            {
                return null;
            }
            return savedData;
        }

        public void SaveDescription(DropDescription description)
        {
            DropDescriptionSavedData savedData;
            if (!m_descriptions.TryGetValue(description.ID, out savedData))
            {
                savedData = new DropDescriptionSavedData();
                m_descriptions.Add(description.ID, savedData);
            }
            savedData.CopyFrom(description);
        }
    }
}
