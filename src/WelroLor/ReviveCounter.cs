/*
 * Counts every ReviveUsed event, whatever its args, and saves the count as a SimpleValueSavable
 * tagged with this type so that GetWatcherFromData rebuilds a ReviveCounter.
 */
namespace WelroLor
{
    public class ReviveCounter : ProgressionWatcher 
    {
        public int NbReviveUsed;

        public ReviveCounter() : base()
        {
        }

        public override TrackedProgressionValue GetTrackedValue()
        {
            return TrackedProgressionValue.ReviveUsed;
        }

        public override void ProcessEvent(object args)
        {
            NbReviveUsed++;
        }

        public override Rendavio.SavableData GetSavableObject()
        {
            SimpleValueSavable data = new SimpleValueSavable(typeof(ReviveCounter), NbReviveUsed);
            return data;
        }

        public override void SetupFromSavableObject(Rendavio.SavableData source)
        {
            // Replaces the count with the saved value; the cast throws for any other data type.
            NbReviveUsed = ((SimpleValueSavable)source).Value;
        }
    }
}
