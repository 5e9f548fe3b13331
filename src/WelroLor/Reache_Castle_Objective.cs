using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Complete after a single reach of the matching castle, since the target is fixed at 1.
    /// </summary>
    public class Reache_Castle_Objective : SimpleTargetValueObjective
    {
        /// <summary>
        /// Not written by GetSavableObject, so after a reload it is null and only a null castle id
        /// matches.
        /// </summary>
        string CastleId;
        public Reache_Castle_Objective()
            : base()
        {
            TargetValue = 1;
        }

        public Reache_Castle_Objective(string castleToReach)
            : this()
        {
            CastleId = castleToReach;
        }

        public override string GetDebugName()
        {
            return string.Format("Reach castle {0}", CastleId);
        }

        public override TrackedProgressionValue GetTrackedValue()
        {
            return TrackedProgressionValue.CastleReached;
        }

        public override void ProcessEvent(object args)
        {
            // Throws if a non-string argument is sent with CastleReached.
            string ca = (string)args;
            if (ca == CastleId)
            {
                CurrentValue++;
            }
        }

        public override string GetObjectiveTitle()
        {
            return string.Format("Reach Castle {0}", CastleId);
        }

        public override string GetObjectiveProgressionLabel()
        {
            return IsComplete() ? "Reached" : "Not Reached";
        }
    }
}
