namespace Rendavio.Online.Guild
{
    /// <summary>
    /// Outcome of a guild creation: ErrorCode 0 on success, otherwise the code and message of the
    /// request that failed.
    /// </summary>
    public class CreateResult
    {
        public CreateResult()
        {
            ErrorMessage = string.Empty;
        }

        public CreateResult(int errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public int ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }
    }
}
