namespace WelroLor
{
    /// <summary>
    /// Targetter predicate: must the current target be refreshed.
    /// </summary>
    public delegate bool RefreshTargetDelegate(Targetable currentTarget);
}
