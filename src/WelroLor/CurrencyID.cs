namespace WelroLor
{
    /// <summary>
    /// Indices of the per-currency arrays (e.g. the level-up rewards): the same values as
    /// MightyCurrencyType, under the names the UI uses.
    /// </summary>
    public class CurrencyID
    {
        public enum Type
        {
            SoftCurrency = (int)MightyCurrencyType.Soft,
            HardCurrency = (int)MightyCurrencyType.Hard,
            ShardCurrency = (int)MightyCurrencyType.Shard,
            Experience = (int)MightyCurrencyType.Experience,
            HardGachaKey = (int)MightyCurrencyType.HardGachaKey,
            EventGachaKey = (int)MightyCurrencyType.EventGachaKey,
            GuildGachaKey = (int)MightyCurrencyType.GuildGachaKey,
            RaidTicket = (int)MightyCurrencyType.RaidTicket,
        }
    }
}
