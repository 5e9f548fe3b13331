using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Target scoring rule: score of a Targetable seen from a Transform (TargetManager multiplies
    /// it by PriorityFactor).
    /// </summary>
    public delegate float TargetRule(Transform entity, Targetable target);
}
