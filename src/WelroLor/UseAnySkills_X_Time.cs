/*
 * A skill-use objective: each SkillUsed event adds one through the inherited ProcessEvent,
 * whatever the skill, until CurrentValue reaches TargetValue.
 */
using UnityEngine;

namespace WelroLor
{
    public class UseAnySkills_X_Time : SimpleTargetValueObjective
    {
        public UseAnySkills_X_Time()
            : base()
        {
        }

        public override string GetDebugName()
        {
            return string.Format("Use any skill {0} times | Current : {1}", TargetValue, CurrentValue);
        }

        public override TrackedProgressionValue GetTrackedValue()
        {
            return TrackedProgressionValue.SkillUsed;
        }

        public override string GetObjectiveTitle()
        {
            return string.Format("Cast {0} skills",TargetValue);
        }

        public override string GetObjectiveProgressionLabel()
        {
            // Reads current over target; for example, three casts toward ten give "3/10".
            return string.Format("{0}/{1}", CurrentValue, TargetValue);
        }
    }
}
