/*
 * Sets up the base types for watchers and objectives, their saved data forms, and a reward that
 * pays the player. Saved watcher data records the watcher's runtime type by assembly-qualified
 * name. GetWatcherFromData creates that type through its parameterless constructor and then lets
 * the new watcher read the data back. Objectives add a quest guid, a start time and a claimed
 * flag, which ProgressionObjective restores from ObjectifDataSavable.
 */
using Rendavio;
using UnityEngine;
using System;

namespace WelroLor
{
    public abstract class ProgressionWatcher : Savable
    {
        public abstract void ProcessEvent(System.Object args);
        public abstract TrackedProgressionValue GetTrackedValue();
    }

    [Serializable]
    public abstract class WatcherData : SavableData
    {
        /// <summary>
        /// The runtime type is kept, by name (the binary formatter does not write a Type), so
        /// GetWatcherFromData can build the right watcher class back on load.
        /// </summary>
        public WatcherData(Type savedObjectType)
        {
            objectType = savedObjectType.AssemblyQualifiedName;
        }

        private string objectType;

        public static ProgressionWatcher GetWatcherFromData(WatcherData data)
        {
            // A saved type name that no longer resolves, or a class without a public parameterless
            // constructor, makes this load throw.
            ProgressionWatcher obj = (ProgressionWatcher)Activator.CreateInstance(Type.GetType(data.objectType));
            obj.SetupFromSavableObject(data);
            return obj;
        }
    }

    public abstract class ProgressionObjective : ProgressionWatcher
    {

        /// <summary>
        /// Links the objective to its DailyQuestDescriptor; ProgressionMonitor finds descriptors by
        /// this value.
        /// </summary>
        public string QuestGUID;
        public double StartedTime;
        public bool HasBeenClaimed;


        public abstract bool IsComplete();
        public abstract string GetDebugName();
        public abstract string GetObjectiveTitle();
        public abstract string GetObjectiveProgressionLabel();
        public abstract float GetObjectiveProgression();

        /// <summary>
        /// HasBeenClaimed is stored in the saved data and restored here.
        /// </summary>
        public override void SetupFromSavableObject(SavableData source)
        {
            // The source must be an ObjectifDataSavable or a subclass of it, or the cast throws.
            var realSource = (ObjectifDataSavable)source;
            StartedTime = realSource.StartedTime;
            QuestGUID = realSource.Guid;
            HasBeenClaimed = realSource.HasBeenClaimed;
        }
    }

    [Serializable]
    public abstract class ObjectifDataSavable : WatcherData
    {
        public double StartedTime;
        public string Guid;
        public bool HasBeenClaimed;

        public ObjectifDataSavable(Type objectType, double startedTime, string guid, bool hasBeenClaimed)
            : base(objectType)
        {
            StartedTime = startedTime;
            Guid = guid;
            HasBeenClaimed = hasBeenClaimed;
        }
    }

    [Serializable]
    public class ProgressionReward : MightyScriptableObject
    {
        public enum RewardType
        {
            SoftCurrency,
            HardCurrency,
            Experience
        }

        [SerializeField]
        public RewardType m_rewardType;
        [SerializeField]
        public float m_numberValue;


        public ProgressionReward()
        {

        }

        public bool ValidateReward()
        {
            return true;
        }

        /// <summary>
        /// Credits the profile according to the reward type, then saves the profile in every case,
        /// including the default branch.
        /// </summary>
        public void GiveReward()
        {
            var playerProfile = MightyGlobalData.Instance.PlayerProfile;
            switch (m_rewardType)
            {
                case RewardType.SoftCurrency:
                    // The uint cast truncates the float amount; for example, 12.7 gives 12.
                    playerProfile.Resources.AddCurrency(MightyCurrencyType.Soft, (uint)m_numberValue);
                    playerProfile.IsDirty = true;
                    break;
                case RewardType.HardCurrency:
                playerProfile.Resources.AddCurrency(MightyCurrencyType.Hard, (uint)m_numberValue);
                    playerProfile.IsDirty = true;
                    break;
                case RewardType.Experience:
                    playerProfile.Experience.RewardExperience((uint)m_numberValue);
                    playerProfile.IsDirty = true;
                    break;
                default:
                    break;
            }

            SaveManager.Instance.Save(playerProfile);
        }

    }
}
