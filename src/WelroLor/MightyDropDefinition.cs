using System;

namespace WelroLor
{
    /// <summary>
    /// Reference from level, quest, gacha and recycle data to a drop table: the table's ID, i.e.
    /// its asset name under Resources/Data/DropTables/. The drop manager draws the table once.
    /// </summary>
    [Serializable]
    public class MightyDropDefinition
    {
        public string DropTableName;
    }
}
