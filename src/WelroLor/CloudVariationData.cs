using System;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// One cloud layer of a preset variation: its height, the time of one full turn, its mesh and
    /// the ambient colour it is lit with.
    /// </summary>
    [Serializable]
    public class CloudVariationData
    {
        public float YPosition;
        public float RevolutionTime;
        public Mesh CloudMesh;
        public Color AmbientColor;
    }
}
