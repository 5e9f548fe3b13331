/*
 * A one-step objective that completes when a CastleReached event names its castle. Its saved form
 * adds the castle id to the plain target-value data. The constructor sets the target to 1, and
 * ProcessEvent compares the event's string args with CastleId.
 */
using UnityEngine;

namespace WelroLor
{
    public class Reache_Castle_Objective : SimpleTargetValueObjective
    {
        /// <summary>
        /// Saved with the progress, so a reloaded objective still waits for the same castle.
        /// </summary>
        string CastleId;
        public Reache_Castle_Objective()
            : base()
        {
            TargetValue = 1;
        }

        /// <summary>
        /// The parameterless constructor runs first, so the target is 1 here as well; loading uses
        /// the parameterless form.
        /// </summary>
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
            // Args must be a string or null; any other type makes the cast throw.
            string ca = (string)args;
            if (ca == CastleId)
            {
                // Each later match adds one more, so CurrentValue can exceed 1; IsComplete still
                // holds because it tests for at least the target.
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

        public override Rendavio.SavableData GetSavableObject()
        {
            // GetType records the runtime class, so a subclass reloads as itself.
            return new Reache_Castle_ObjectiveSavable(this.GetType(), StartedTime, QuestGUID, HasBeenClaimed, TargetValue, CurrentValue, CastleId);
        }

        /// <summary>
        /// Saved data of the plain objective form holds no castle id, so the id stays unset.
        /// </summary>
        public override void SetupFromSavableObject(Rendavio.SavableData source)
        {
            base.SetupFromSavableObject(source);
            var realSource = source as Reache_Castle_ObjectiveSavable;
            if (realSource != null)
            {
                CastleId = realSource.CastleId;
            }
        }
    }

    [System.Serializable]
    public class Reache_Castle_ObjectiveSavable : SimpleObjectiveMonitorSavable
    {
        public string CastleId;

        public Reache_Castle_ObjectiveSavable(System.Type t, double startedTime, string QuestDescriptorId, bool hasBeenClaimed, int target, int current, string castleId)
            : base(t, startedTime, QuestDescriptorId, hasBeenClaimed, target, current)
        {
            CastleId = castleId;
        }
    }
}
