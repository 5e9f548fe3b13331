/*
 * Defines two quest-count objectives that both listen to QuestFinished: one counts every finished
 * quest, the other counts only quests played on hard difficulty. Both use the inherited counter,
 * target and completion test, and differ only in which events reach that counter and in their
 * display strings.
 */
using UnityEngine;

namespace WelroLor
{
    public class Complete_X_Quest_Objective : SimpleTargetValueObjective
    {
        public Complete_X_Quest_Objective()
            : base()
        {
        }
        public override TrackedProgressionValue GetTrackedValue()
        {
            return TrackedProgressionValue.QuestFinished;
        }

        public override string GetDebugName()
        {
            return string.Format("Complete {0} Quest | Current {1}", TargetValue, CurrentValue);
        }

        public override string GetObjectiveTitle()
        {
            return string.Format("Complete {0} Quests",TargetValue);
        }

        public override string GetObjectiveProgressionLabel()
        {
            return string.Format("{0}/{1}", CurrentValue, TargetValue);
        }
    }

    public class Complete_X_QuestHardMode_Objective : SimpleTargetValueObjective
    {
        public Complete_X_QuestHardMode_Objective()
            : base()
        {
        }

        /// <summary>
        /// Expects the finished level's LevelDescriptor as args. Only a level whose
        /// CastleDifficulty is HARD is passed on, so other difficulties leave CurrentValue
        /// unchanged; for example, a target of 3 needs three hard finishes.
        /// </summary>
        public override void ProcessEvent(object args)
        {
            LevelDescriptor level = args as LevelDescriptor;
            if (level.CastleDifficulty == StoryCastleDifficulty.HARD)
            {
                // The base call adds exactly one to CurrentValue.
                base.ProcessEvent(args);
            }
        }

        public override TrackedProgressionValue GetTrackedValue()
        {
            return TrackedProgressionValue.QuestFinished;
        }

        public override string GetDebugName()
        {
            return string.Format("Complete {0} HardQuest | Current : {1}", TargetValue, CurrentValue);
        }

        public override string GetObjectiveTitle()
        {
            return string.Format("Complete {0} HardQuest" , TargetValue);
        }

        public override string GetObjectiveProgressionLabel()
        {
            return string.Format("{0}/{1}", CurrentValue, TargetValue);
        }
    }
}
