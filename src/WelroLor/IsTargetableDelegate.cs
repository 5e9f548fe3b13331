namespace WelroLor
{
    /// <summary>
    /// Targetable predicate: can it be targeted now.
    /// </summary>
    public delegate bool IsTargetableDelegate();
}
