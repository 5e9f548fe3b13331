/*
 * Silence affliction reduced to a constant progress of 1; starting, updating and stopping come
 * from SimpleAffliction.
 */
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    ///     Character silence
    /// </summary>
    public sealed class AfflictionSilence : SimpleAffliction<AfflictionSilenceEffectData>
    {
        public AfflictionSilence( AfflictionData afflictionData, AfflictionSilenceEffectData afflictionEffectData) : base(afflictionData, afflictionEffectData)
        {
        }

        public override float GetProgress()
        {
            return 1.0f;
        }
    }
}
