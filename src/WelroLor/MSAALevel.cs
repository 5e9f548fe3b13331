namespace WelroLor
{
    /// <summary>
    /// MSAA setting; the value is the sample count handed to the render textures.
    /// </summary>
    public enum MSAALevel
    {
        One = 1,
        Two = 2,
        Four = 4,
        Eight = 8
    }
}
