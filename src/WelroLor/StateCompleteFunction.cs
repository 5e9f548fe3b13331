namespace WelroLor
{
    /// <summary>
    /// StateCompleteNotifier (animator behaviour) callback.
    /// </summary>
    public delegate void StateCompleteFunction();
}
