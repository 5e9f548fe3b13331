namespace Rendavio
{
    /// <summary>
    /// Something the menu system updates itself each frame.
    /// </summary>
    public interface IManualUpdatable
    {
        void ManualUpdate();
    }
}
