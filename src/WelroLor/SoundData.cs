/*
 * Asset data for one sound: its clips, a delay, and player and source settings.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WelroLor
{
    public class SoundData : MightyScriptableObject
    {
        public List<AudioClip> m_Sounds;
        public float m_SoundDelay;

        public SoundPlayerData m_SoundPlayerData;
        public SoundSourceData m_SoundSourceData;
    }
}
