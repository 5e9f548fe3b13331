namespace WelroLor
{
    /// <summary>
    /// Kind of room game event.
    /// </summary>
    public enum RoomGameEventType
    {
        Spawn,
        Spawner
    }
}
