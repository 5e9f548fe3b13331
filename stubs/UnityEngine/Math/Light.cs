// Stand-in for the Unity engine: Light and its enums; nothing is lit, it keeps its values.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LightType
    {
        Directional = 1,
        Point = 2,
    }

    public enum LightShadows
    {
        None = 0,
    }

    public sealed class Light : Behaviour
    {
        public Light()
        {
            type = LightType.Point;
            color = new Color(1f, 1f, 1f, 1f);
            intensity = 1f;
            bounceIntensity = 1f;
            cullingMask = -1;
        }

        public LightType type { get; set; }
        public Color color { get; set; }
        public float intensity { get; set; }
        public LightShadows shadows { get; set; }
        public float bounceIntensity { get; set; }
        public int cullingMask { get; set; }

        // The enabled, active lights of that type whose culling mask takes in the layer.
        public static Light[] GetLights(LightType type, int layer)
        {
            List<Light> result = new List<Light>();
            foreach (Light light in FindObjectsOfType<Light>())
            {
                if (light.type == type && light.isActiveAndEnabled && (light.cullingMask & (1 << layer)) != 0)
                {
                    result.Add(light);
                }
            }
            return result.ToArray();
        }
    }
}
