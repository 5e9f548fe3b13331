// Stand-in for the Unity engine: LayerMask, here the project's layer names.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // The layer table of the project's tag manager settings (not part of the scripts). Layers 0-7 are the
        // engine's built-in ones; the user layers follow the "Physics_<Side>[_MinusProjectile]" and
        // "Physics_Projectile_<Side>" scheme that MightyGlobals reads.
        static readonly string[] s_layerNames = new string[32]
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Physics_Environment", "Physics_Environment_MinusProjectile", "Physics_Player", "Physics_Enemy",
            "Physics_Projectile_Environment", "Physics_Projectile_Player", "Physics_Projectile_Enemy", "",
            "", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "", "",
        };

        // An unnamed or out-of-range layer gives the empty string.
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= s_layerNames.Length)
            {
                return "";
            }
            return s_layerNames[layer];
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            return Array.IndexOf(s_layerNames, layerName);
        }
    }
}
