using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// Math helpers shared by gameplay, camera and UI code.
    /// </summary>
    public static class ExtendedMath
    {
        /// <summary>
        /// Tolerance of the float comparisons below.
        /// </summary>
        public const float Epsilon = 1e-5f;

        /// <summary>
        /// Moves current toward target independently of the frame rate: damping is the time
        /// constant in seconds, so after that much time about 63% of the gap is closed. A damping
        /// of 0 or less jumps straight to the target.
        /// </summary>
        public static float Damping(float current, float target, float deltaTime, float damping)
        {
            return current + (target - current) * DampingFactor(deltaTime, damping);
        }

        public static Vector2 Damping(Vector2 current, Vector2 target, float deltaTime, float damping)
        {
            return current + (target - current) * DampingFactor(deltaTime, damping);
        }

        public static Vector3 Damping(Vector3 current, Vector3 target, float deltaTime, float damping)
        {
            return current + (target - current) * DampingFactor(deltaTime, damping);
        }

        public static Vector4 Damping(Vector4 current, Vector4 target, float deltaTime, float damping)
        {
            return current + (target - current) * DampingFactor(deltaTime, damping);
        }

        public static bool FloatEquals(float a, float b)
        {
            return Mathf.Abs(a - b) <= Epsilon;
        }

        public static bool FloatLessOrEquals(this float a, float b)
        {
            return a <= b + Epsilon;
        }

        public static bool FloatGreaterOrEquals(float a, float b)
        {
            return a >= b - Epsilon;
        }

        /// <summary>
        /// Start speed and (negative) acceleration of a uniformly slowed move that covers distance
        /// in duration and stops exactly then: v0 = 2d/t and a = -2d/t². For example 4 m in 2 s
        /// gives v0 = 4 m/s and a = -2 m/s². A duration of 0 or less leaves both unchanged.
        /// </summary>
        public static void ComputeAccV0(float distance, float duration, ref float acceleration, ref float v0)
        {
            if (duration <= 0f)
            {
                return;
            }

            v0 = 2f * distance / duration;
            acceleration = -v0 / duration;
        }

        /// <summary>
        /// Point at t (0 to 1) on the cubic Bezier curve from p0 to p3 with control points p1, p2.
        /// </summary>
        public static Vector3 ComputeCubicalBezierCurve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float u = 1f - t;
            return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
        }

        private static float DampingFactor(float deltaTime, float damping)
        {
            if (damping <= 0f)
            {
                return 1f;
            }
            return 1f - Mathf.Exp(-deltaTime / damping);
        }
    }
}
