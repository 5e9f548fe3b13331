/*
 * Stun affliction reduced to a constant progress of 1; starting, updating and stopping come from
 * SimpleAffliction.
 */
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    ///     Character Stun
    /// </summary>
    public sealed class AfflictionStun : SimpleAffliction<AfflictionStunEffectData>
    {
        public AfflictionStun(AfflictionData afflictionData, AfflictionStunEffectData afflictionEffectData) : base(afflictionData, afflictionEffectData) {}

        public override float GetProgress()
        {
            return 1.0f;
        }
    }
}
