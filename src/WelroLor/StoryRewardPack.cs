/*
 * A reward pack that also keeps previous objective states as bits of one byte, which are cleared
 * together with the rest of the pack.
 */
using System;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public class StoryRewardPack : RewardPack
    {
        public Byte PrevObjectivesStates;

        public override void Clear()
        {
            base.Clear();
            PrevObjectivesStates = 0;
        }

        public bool GetPrevObjectivesState(int index)
        {
            // Indexes 0 to 7 map to bits 0 to 7; index 2 gives mask 4, so with states 5 (binary
            // 101) it returns true.
            byte val = (byte)(1 << index);
            return (PrevObjectivesStates & val) > 0;
        }

        public void SetObjectivePrevState(int index, bool value)
        {
            byte val = (byte)(1 << index);
            if (value)
            {
                PrevObjectivesStates |= val;
            }
            else
            {
                // Subtracting only when the bit is set clears that bit without touching the
                // others.
                if ((PrevObjectivesStates & val) > 0)
                {
                    PrevObjectivesStates -= val;
                }
            }
        }
    }
}
