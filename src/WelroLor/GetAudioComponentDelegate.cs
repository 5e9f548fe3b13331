namespace WelroLor
{
    /// <summary>
    /// Targetable hook returning the owner's AudioComponent.
    /// </summary>
    public delegate AudioComponent GetAudioComponentDelegate();
}
