namespace WelroLor
{
    /// <summary>
    /// Currencies: the index of MightyResourcesPack.Currencies (CurrencyCount = 8 entries).
    /// CurrencyCount is the count marker, not a currency.
    /// </summary>
    public enum MightyCurrencyType
    {
        Soft = 0,
        Hard = 1,
        Shard = 2,
        Experience = 3,
        HardGachaKey = 4,
        EventGachaKey = 5,
        GuildGachaKey = 6,
        RaidTicket = 7,
        CurrencyCount = 8
    }
}
