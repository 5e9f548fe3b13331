/*
 * Holds the intro and loop music and four room reverb presets.
 */
using UnityEngine;
using WelroLor;

public class PresetSoundData : MightyScriptableObject
{
    public SoundData MusicIntro;
    public SoundData MusicLoop;
    public RoomAudioInfo[] RoomAudioInfo = new RoomAudioInfo[4];
}
