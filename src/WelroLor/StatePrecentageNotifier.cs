namespace WelroLor
{
    /// <summary>
    /// Callback of StatePercentageNotifier at a given normalized time.
    /// </summary>
    public delegate void StatePrecentageNotifier();
}
