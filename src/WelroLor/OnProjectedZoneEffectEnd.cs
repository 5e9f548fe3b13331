using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Called with the landing position of a projected zone effect.
    /// </summary>
    public delegate void OnProjectedZoneEffectEnd(Vector3 endPosition);
}
