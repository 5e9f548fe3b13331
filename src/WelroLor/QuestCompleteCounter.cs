/*
 * Counts every QuestFinished event, whatever its args, and saves the count as a SimpleValueSavable
 * tagged with this type so that loading rebuilds the same counter.
 */
namespace WelroLor
{
    public class QuestCompleteCounter : ProgressionWatcher 
    {
        public int NbQuestComplete;

        public QuestCompleteCounter() : base()
        {
        }

        public override TrackedProgressionValue GetTrackedValue()
        {
            return TrackedProgressionValue.QuestFinished;
        }

        public override void ProcessEvent(object args)
        {
            NbQuestComplete++;
        }

        public override Rendavio.SavableData GetSavableObject()
        {
            SimpleValueSavable data = new SimpleValueSavable(typeof(QuestCompleteCounter), NbQuestComplete);
            return data;
        }

        public override void SetupFromSavableObject(Rendavio.SavableData source)
        {
            // The source must be a SimpleValueSavable, or the cast throws.
            NbQuestComplete = ((SimpleValueSavable)source).Value;
        }
    }
}
