/*
 * Keeps a character's active buffs as a list of BuffData records and removes them when they
 * expire. Buffs timed in seconds lose game delta time in ManualUpdate. NbAttacks buffs lose one
 * per OnHitLanded call. Either kind is removed in ManualUpdate once its Duration is zero or less,
 * and each removal is reported to the character's StopBuff. IsBuffed reads one stat across the
 * list and reports the first positive value.
 */
using UnityEngine;
using System.Collections.Generic;

// component changing buff
namespace WelroLor
{
    public sealed class BuffData
    {
        public BuffEffectsData BuffEffectsData;
        public float Duration;
        public BuffDurationType DurationType;
        public BuffVfxData[] BuffVfxArray;
        public bool IsSilentBuff;

        /// <summary>
        /// Builds an effects record that sets only the given stat, indexed by the enum's integer
        /// value; every other stat entry keeps what a new BuffEffectsData gives it.
        /// </summary>
        public BuffData(GameStats statName, float statValue, bool isRelative, float duration, BuffVfxData[] buffVfxArray, BuffDurationType durationType = BuffDurationType.Seconds, bool isSilent = false)
        {
            BuffEffectsData buffEffectsData = new BuffEffectsData();
            buffEffectsData.BuffStatEffects[(int)statName].Value = statValue;
            buffEffectsData.BuffStatEffects[(int)statName].IsRelative = isRelative;
            BuffEffectsData = buffEffectsData;
            Duration = duration;
            BuffVfxArray = buffVfxArray;
            DurationType = durationType;
            IsSilentBuff = isSilent;
        }

        public BuffData(BuffEffectsData buffEffectsData, float duration, BuffVfxData[] buffVfxArray, BuffDurationType durationType = BuffDurationType.Seconds, bool isSilent = false)
        {
            BuffEffectsData= buffEffectsData;
            Duration = duration;
            BuffVfxArray = buffVfxArray;
            DurationType = durationType;
            IsSilentBuff = isSilent;
        }
    }

    public sealed class CharacterBuffComponent : CharacterGameComponent
    {
        List<BuffData> m_buffs;

        public CharacterBuffComponent(GameCharacter character) : base(character)
        {
            m_buffs = new List<BuffData>();
        }

        /// <summary>
        /// Stops every buff, so the character is told about each one before the list is empty.
        /// </summary>
        public void Reset()
        {
            // Walks backwards so that RemoveAt inside StopBuff only shifts entries already
            // visited.
            for (int i = m_buffs.Count - 1; i >= 0; --i)
            {
                StopBuff(m_buffs[i], i);
            }
        }

        public void ManualUpdate()
        {
            for (int i = m_buffs.Count - 1; i >= 0; --i)
            {
                BuffData buffData = m_buffs[i];
                // For NbAttacks buffs, Duration holds the remaining hit count, so only Seconds
                // buffs lose time here.
                if(buffData.DurationType == BuffDurationType.Seconds)
                {
                    buffData.Duration -= Rendavio.TimeManager.GameDeltaTime;
                }
                // This check covers every duration type, so an NbAttacks buff counted down to zero
                // by OnHitLanded is removed here on the next update.
                if (buffData.Duration <= 0)
                {
                    StopBuff(buffData, i);
                }
            }
        }

        public void StartBuff(BuffData buff)
        {
            m_buffs.Add(buff);
        }

        void StopBuff(BuffData buffData, int index)
        {
            // The buff is taken out of the list before the character is notified.
            m_buffs.RemoveAt(index);
            character.StopBuff(buffData);
        }

        /// <summary>
        /// Returns the first buff in list order with a positive value for the stat, and leaves
        /// value untouched when there is none; for example, values 0 then 1.2 give true with 1.2.
        /// </summary>
        public bool IsBuffed(GameStats buffType, ref float value)
        {
            for (int i = 0; i < m_buffs.Count; i++)
            {
                float v = m_buffs[i].BuffEffectsData.BuffStatEffects[(int)buffType].Value;
                if (v > 0)
                {
                    value = v;
                    return true;
                }
            }
            return false;
        }

        public void OnHitLanded()
        {
            for (int i = m_buffs.Count - 1; i >= 0; i--)
            {
                BuffData buffData = m_buffs[i];
                // Counts a hit against attack-limited buffs only; their removal waits for
                // ManualUpdate.
                if (buffData.DurationType == BuffDurationType.NbAttacks)
                {
                    buffData.Duration -= 1;
                }
            }
        }
    }
}
