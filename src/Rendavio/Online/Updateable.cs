namespace Rendavio.Online
{
    /// <summary>
    /// An object ticked by a TargetUpdater, once per physics step.
    /// </summary>
    public interface Updateable
    {
        void Update();
    }
}
