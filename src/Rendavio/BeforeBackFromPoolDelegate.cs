namespace Rendavio
{
    /// <summary>
    /// Runs on an element leaving its pool, while it is still inactive, so it can be set up
    /// before its OnEnable and OnBackFromPool.
    /// </summary>
    public delegate void BeforeBackFromPoolDelegate(PoolElement poolElement);
}
