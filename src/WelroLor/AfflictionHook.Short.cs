/*
 * Hook affliction whose only behaviour of its own is a constant progress of 1; starting, updating
 * and stopping come from SimpleAffliction.
 */
using UnityEngine;
using UnityEngine.Networking;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    ///     Character knockback to give position
    /// </summary>
    public sealed class AfflictionHook : SimpleAffliction<AfflictionHookEffectData>
    {
        public AfflictionHook(AfflictionData afflictionData, AfflictionHookEffectData afflictionEffectData) : base(afflictionData, afflictionEffectData) {}

        public override float GetProgress()
        {
            return 1.0f;
        }
    }
}
