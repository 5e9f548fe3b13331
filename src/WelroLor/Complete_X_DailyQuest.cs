/*
 * A daily-quest-count objective that listens to DailyQuestCompleted. The inherited ProcessEvent
 * adds one per event, so the objective completes once that many dailies are done.
 */
using UnityEngine;

namespace WelroLor
{
    public class Complete_X_DailyQuest : SimpleTargetValueObjective
    {
        public Complete_X_DailyQuest()
            : base()
        {
        }

        public override string GetDebugName()
        {
            return string.Format("Complete {0} Daily quest | Current : {1}", TargetValue, CurrentValue);
        }

        public override TrackedProgressionValue GetTrackedValue()
        {
            return TrackedProgressionValue.DailyQuestCompleted;
        }

        public override string GetObjectiveTitle()
        {
            return string.Format("Complete {0} dailies",TargetValue);
        }

        public override string GetObjectiveProgressionLabel()
        {
            // Shows progress as current over target; for example, 2 done toward 3 gives "2/3".
            return string.Format("{0}/{1}", CurrentValue, TargetValue);
        }
    }
}
