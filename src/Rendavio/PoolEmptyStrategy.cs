namespace Rendavio
{
    /// <summary>
    /// What a Pool does when asked for an element while none is free.
    /// </summary>
    public enum PoolEmptyStrategy
    {
        /// <summary>
        /// Adds as many new elements as are in use, then hands one out.
        /// </summary>
        Extend_Double,
        /// <summary>
        /// Throws PoolEmptyException.
        /// </summary>
        Crash,
        /// <summary>
        /// Logs a warning and hands out null.
        /// </summary>
        ReturnNull,
        /// <summary>
        /// Takes back the element handed out longest ago and hands it out again.
        /// </summary>
        ReturnOldest
    }
}
