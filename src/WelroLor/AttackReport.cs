/*
 * Outcome of one hit: the damage dealt and whether it was critical or lethal. ClearReport zeroes
 * all three.
 */
using UnityEngine;

namespace WelroLor
{
    public struct AttackReport
    {
        public float Damages;
        public bool IsCritical;
        public bool IsKillingBlow;

        public void ClearReport()
        {
            Damages = 0.0f;
            IsCritical = false;
            IsKillingBlow = false;
        }
    }
}
