namespace Rendavio.Online
{
    /// <summary>
    /// A service that is set up by one Init call after it is built.
    /// </summary>
    public interface IService
    {
        void Init();
    }
}
