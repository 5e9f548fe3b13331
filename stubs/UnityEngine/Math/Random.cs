// Stand-in for the Unity engine: Random, the engine's shared random source (backed by System.Random).
using System;

namespace UnityEngine
{
    public sealed class Random
    {
        static System.Random s_random = new System.Random();

        // In [0, 1], both ends included.
        public static float value
        {
            get { return (float)(s_random.Next(0, 16777217) / 16777216.0); }
        }

        // Float range: both ends included; the arguments may come in either order.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // Int range: min included, max excluded; min when they are equal, and a value in (max, min]
        // when the range is reversed.
        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            if (min < max)
            {
                return (int)(min + (long)(s_random.NextDouble() * ((long)max - min)));
            }
            return (int)(min - (long)(s_random.NextDouble() * ((long)min - max)));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                // Uniform over the disc.
                double angle = s_random.NextDouble() * Math.PI * 2.0;
                double radius = Math.Sqrt(s_random.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = s_random.NextDouble() * 2.0 - 1.0;
                double angle = s_random.NextDouble() * Math.PI * 2.0;
                double r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                // Uniform over the ball.
                double radius = Math.Pow(s_random.NextDouble(), 1.0 / 3.0);
                return onUnitSphere * (float)radius;
            }
        }
    }
}
