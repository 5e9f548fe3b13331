namespace Rendavio.Online.Guild
{
    /// <summary>
    /// How GuildService.Connect signs the player in.
    /// </summary>
    public enum ConnectionMode
    {
        /// <summary>
        /// The device's ubimobile access token (native SDK or REST).
        /// </summary>
        UbimobileToolkit,
        /// <summary>
        /// Debug: a locally built UbiServices ticket for this device's debug profile.
        /// </summary>
        FakeUbi,
        /// <summary>
        /// Google Play Games sign-in.
        /// </summary>
        Google,
        /// <summary>
        /// Debug: Google sign-in with a made-up auth code for this device.
        /// </summary>
        FakeGoogle
    }
}
