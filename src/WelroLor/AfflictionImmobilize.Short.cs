/*
 * Immobilize affliction reduced to a constant progress of 1; starting, updating and stopping come
 * from SimpleAffliction.
 */
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    ///     Character immobilization
    /// </summary>
    public sealed class AfflictionImmobilize : SimpleAffliction<AfflictionImmobilizeEffectData>
    {
        public AfflictionImmobilize(AfflictionData afflictionData, AfflictionImmobilizeEffectData afflictionEffectData) : base(afflictionData, afflictionEffectData)
        {
        }

        public override float GetProgress()
        {
            return 1.0f;
        }
    }
}
