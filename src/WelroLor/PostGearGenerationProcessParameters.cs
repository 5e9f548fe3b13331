using System;

namespace WelroLor
{
    /// <summary>
    /// How a RewardSource post-processes the gear it generates (GearGenerator).
    /// </summary>
    [Serializable]
    public struct PostGearGenerationProcessParameters
    {
        /// <summary>
        /// Bounds, in percent of the gear's maximum rank, of the stars a new gear starts with.
        /// </summary>
        [Serializable]
        public struct StarsPrefillParameters
        {
            public float PercentageMin;
            public float PercentageCap;
        }

        public StarsPrefillParameters m_starsPrefillParameters;
    }
}
