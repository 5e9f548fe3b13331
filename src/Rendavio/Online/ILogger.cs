namespace Rendavio.Online
{
    /// <summary>
    /// Gives the prefix that the OnlineServicesExtension log methods put before each message.
    /// </summary>
    public interface ILogger
    {
        string LogPrefix { get; }
    }
}
