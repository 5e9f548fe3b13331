/*
 * Gives target-value objectives a counter that rises by one per event and a completion test
 * against the target. Both numbers are stored in SimpleObjectiveMonitorSavable together with the
 * base objective fields.
 */
using Rendavio;
using System;

namespace WelroLor
{

    public abstract class SimpleTargetValueObjective : ProgressionObjective
    {
        public int CurrentValue;
        public int TargetValue;

        public override void ProcessEvent(System.Object args)
        {
            CurrentValue++;
        }

        public override bool IsComplete()
        {
            return CurrentValue >= TargetValue;
        }

        public override float GetObjectiveProgression()
        {
            // Uses float division; for example, 2 of 5 gives 0.4, and the result exceeds 1 when
            // the counter overshoots, so 6 of 5 gives 1.2.
            return (float)CurrentValue / TargetValue;
        }
        public override SavableData GetSavableObject()
        {
            var savedData = new SimpleObjectiveMonitorSavable(this.GetType(), StartedTime, QuestGUID, HasBeenClaimed, TargetValue, CurrentValue);
            return savedData;
        }

        public override void SetupFromSavableObject(SavableData source)
        {
            // Base fields load first; the cast then needs a SimpleObjectiveMonitorSavable or a
            // subclass such as Reache_Castle_ObjectiveSavable.
            base.SetupFromSavableObject(source);
            var realSource = (SimpleObjectiveMonitorSavable)source;
            CurrentValue = realSource.CurrentValue;
            TargetValue = realSource.TargetValue;
        }

    }

    [Serializable]
    public class SimpleObjectiveMonitorSavable : ObjectifDataSavable
    {
        public int CurrentValue;
        public int TargetValue;

        public SimpleObjectiveMonitorSavable(Type t, double startedTime, string QuestDescriptorId, bool hasBeenClaimed, int target, int current)
            : base(t, startedTime, QuestDescriptorId, hasBeenClaimed)
        {
            TargetValue = target;
            CurrentValue = current;
        }
    }
}
