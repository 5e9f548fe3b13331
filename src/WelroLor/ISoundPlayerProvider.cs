namespace WelroLor
{
    /// <summary>
    /// Hands out pooled sound players.
    /// </summary>
    public interface ISoundPlayerProvider
    {
        SoundPlayerSingle GetSoundPlayerInstance_Single();
        SoundPlayerRandom GetSoundPlayerInstance_Random();
    }
}
