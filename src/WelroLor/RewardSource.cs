/*
 * A scriptable object carrying post-generation gear parameters; RewardPack.Initialize stores its
 * Guid.
 */
using System;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public class RewardSource : MightyScriptableObject
    {
        public PostGearGenerationProcessParameters m_postGearGenerationProcessParameters;
    }
}
