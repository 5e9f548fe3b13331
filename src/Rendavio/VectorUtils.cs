using UnityEngine;

namespace Mighty.Tools.Utils
{
    public static class VectorUtils
    {
        /// <summary>
        /// Component-wise product, e.g. (1, 2, 3) by (2, 2, 0.5) gives (2, 4, 1.5).
        /// </summary>
        public static Vector3 multiply(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }
    }
}
