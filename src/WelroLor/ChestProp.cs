/*
 * Marks a rewarding prop as a chest: it sets its drop source type before the base Awake runs and
 * always reports full tracked progression.
 */
using UnityEngine;

namespace WelroLor
{
    public class ChestProp : RewardingProp
    {
        public override void Awake()
        {
            m_dropSourceType = GameplayElementType.Chest;
            base.Awake();
        }

        public override float GetTrackedProgression()
        {
            return (1.0f);
        }

        public override RewardingPropType GetRewardingPropType()
        {
            return RewardingPropType.Chest;
        }
    }
}
