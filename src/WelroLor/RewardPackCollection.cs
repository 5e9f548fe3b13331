/*
 * A serializable list of reward packs, saved as the profile's RewardPacks entry.
 */
using System;
using System.Collections.Generic;

namespace WelroLor
{
    [Serializable]
    public class RewardPackCollection : List<RewardPack>
    {
    }
}
