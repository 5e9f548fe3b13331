namespace Rendavio.Online.Guild
{
    /// <summary>
    /// Outcome of GuildService.EditGuild.
    /// </summary>
    public class EditResult
    {
        public bool Success { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
