namespace Rendavio.Online
{
    /// <summary>
    /// Errors raised by the client itself rather than by a server. Each is a single shared
    /// instance, so a failure can be recognised with Equals.
    /// </summary>
    static class HttpErrors
    {
        /// <summary>
        /// The player cancelled the operation (httpCode 0, never a server code).
        /// </summary>
        public static readonly HttpError UserHasCancelOperation = new HttpError(0, "Client::UserHasCancelOperation", "The operation was cancelled by the user");
    }
}
