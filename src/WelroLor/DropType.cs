namespace WelroLor
{
    /// <summary>
    /// Kind of a drop. Drop managers keep one list of undistributed drops per value, indexed
    /// by the value cast to int; Count is the number of lists.
    /// </summary>
    public enum DropType
    {
        Gear,
        Material,
        Coins,
        Shards,
        Experience,
        Hard,
        HardGachaKey,
        EventGachaKey,
        GuildGachaKey,
        RaidTicket,
        Count
    }
}
