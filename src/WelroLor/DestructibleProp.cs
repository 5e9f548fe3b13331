/*
 * Marks a rewarding prop as destructible, setting its drop source type before the base Awake runs
 * and reporting the matching prop type.
 */
using UnityEngine;

namespace WelroLor
{
    public class DestructibleProp : RewardingProp
    {
        public override void Awake()
        {
            m_dropSourceType = GameplayElementType.Destructible;
            base.Awake();
        }

        public override RewardingPropType GetRewardingPropType()
        {
            return RewardingPropType.Destructible;
        }

    }
}
