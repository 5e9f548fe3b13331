namespace WelroLor
{
    /// <summary>
    /// SoundPlayer completion/abort callback.
    /// </summary>
    public delegate void SFXCompleteCallback(SoundPlayer soundPlayer);
}
