namespace WelroLor
{
    /// <summary>
    /// A game event placed in a room (marker: nothing is called through it).
    /// </summary>
    public interface IRoomGameEvent
    {
    }
}
