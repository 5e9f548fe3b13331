namespace WelroLor
{
    /// <summary>
    /// Shared material a preset element uses (MightyDataManager.GetMaterialFromAlias).
    /// </summary>
    public enum MightyMaterialAlias
    {
        Environment,
        Firehole
    }
}
