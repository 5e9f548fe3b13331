/*
 * An item-upgrade objective that listens to ItemUpgraded and counts one per event, through the
 * inherited ProcessEvent, until CurrentValue reaches TargetValue.
 */
using UnityEngine;

namespace WelroLor
{
    public class LevelUp_X_Item : SimpleTargetValueObjective
    {
        public LevelUp_X_Item()
            : base()
        {
        }

        public override string GetDebugName()
        {
            return string.Format("Level up {0} Item | Current : {1}", TargetValue, CurrentValue);
        }

        public override TrackedProgressionValue GetTrackedValue()
        {
            return TrackedProgressionValue.ItemUpgraded;
        }

        public override string GetObjectiveTitle()
        {
            return string.Format("Upgrade {0} Items",TargetValue);
        }

        public override string GetObjectiveProgressionLabel()
        {
            // Reads current over target; for example, one upgrade toward four gives "1/4".
            return string.Format("{0}/{1}", CurrentValue, TargetValue);
        }
    }
}
