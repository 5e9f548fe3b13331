namespace WelroLor
{
    /// <summary>
    /// Target selection of an effect.
    /// </summary>
    public enum TargetTypes
    {
        None,
        Self,
        Ally,
        Enemy,
        Target
    }
}
