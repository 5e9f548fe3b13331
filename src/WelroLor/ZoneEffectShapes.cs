namespace WelroLor
{
    /// <summary>
    /// Shape of a zone effect.
    /// </summary>
    public enum ZoneEffectShapes
    {
        Circle,
        Cone
    }
}
