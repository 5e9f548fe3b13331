/*
 * Knockback affliction reduced to a constant progress of 1; starting, updating and stopping come
 * from SimpleAffliction.
 */
using UnityEngine;
using UnityEngine.Networking;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    ///     Character knockback
    /// </summary>
    public sealed class AfflictionKnockback : SimpleAffliction<AfflictionKnockbackEffectData>
    {
        public AfflictionKnockback(AfflictionData afflictionData, AfflictionKnockbackEffectData afflictionEffectData) : base(afflictionData, afflictionEffectData) {}

        public override float GetProgress() {
            return 1.0f;
        }
    }
}
