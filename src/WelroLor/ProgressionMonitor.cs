/*
 * Routes progression events to watchers and keeps a rotating set of three daily quests, saving
 * both through the save manager. Watchers are filed per tracked value, so NotifyProgression
 * reaches only the watchers for that value; they are also kept in one ordered active list. Daily
 * quests are drawn from the descriptor list, which must be set through DailyQuestList before a
 * refill or a descriptor lookup. Saving writes the active list in order and stores each daily as
 * its position there, and loading rebuilds the list in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extension;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    [SavableFileName("Progression.sav")]
    public class ProgressionMonitor : Savable
    {
        [NonSerialized]
        private List<DailyQuestDescriptor> m_AllDailyQuestDescriptor;

        public List<DailyQuestDescriptor> DailyQuestList { get { return m_AllDailyQuestDescriptor; } set { m_AllDailyQuestDescriptor = value; } }
        private const int c_nbDailyQuest = 3;

        [NonSerialized]
        private SerializableDictionary<TrackedProgressionValue, List<ProgressionWatcher>> m_watcherDictionnary;
        private List<ProgressionWatcher> m_activeWatchers;

        public static TimeSpan c_dailyDuration = new TimeSpan(24, 0, 0);

        private List<ProgressionWatcher> m_CurrentDailyQuests = new List<ProgressionWatcher>(c_nbDailyQuest);

        /// <summary>
        /// GetTimeSpan treats this as seconds since 1970. The -1 start makes the time left
        /// negative, so the first CheckDailyQuests refills.
        /// </summary>
        private double m_lastDailyQuestReset = -1;

        public List<ProgressionWatcher> ActiveWatcher { get { return m_activeWatchers; } }

        private MonitorSavable m_savable;

        public ProgressionMonitor()
        {
            m_savable = new MonitorSavable();
            Initialize();
        }

        private void Initialize()
        {
            // Makes lists only for the tracked values 0 to 5. AddWatcher, RemoveWatcher and
            // NotifyProgression look up a list by tracked value, so each value they use needs an
            // entry here.
            var enumValueCount = 6;
            m_watcherDictionnary = new SerializableDictionary<TrackedProgressionValue, List<ProgressionWatcher>>(enumValueCount);
            for (var i = 0; i < enumValueCount; i++)
            {
                m_watcherDictionnary[(TrackedProgressionValue)i] = new List<ProgressionWatcher>();
            }

            m_activeWatchers = new List<ProgressionWatcher>();
        }

        public void AddWatcher(ProgressionWatcher watcher)
        {
            var tv = watcher.GetTrackedValue();
            m_watcherDictionnary[tv].Add(watcher);
            // A watcher sits in both its value's list and the active list; only the active list
            // decides what gets saved.
            m_activeWatchers.Add(watcher);
        }

        public void RemoveWatcher(ProgressionWatcher watcher)
        {
            var tv = watcher.GetTrackedValue();
            m_watcherDictionnary[tv].Remove(watcher);
            m_activeWatchers.Remove(watcher);
        }

        public void NotifyProgression(TrackedProgressionValue tpt, System.Object args = null, bool saveProgression = false)
        {
            var watchers = m_watcherDictionnary[tpt];
            // The count is read once before the loop, so watchers added during this dispatch are
            // not called for this event.
            var watcherCount = watchers.Count;
            for (var i = 0; i < watcherCount; i++)
            {
                watchers[i].ProcessEvent(args);
            }

            //We save this progression!
            if (saveProgression)
            {
                IsDirty = true;
                SaveManager.Instance.Save(this);
            }
        }

        public void CompleteDailyQuest(ProgressionObjective objective)
        {
            // All three checks must pass, so an incomplete quest, a quest that is not among the
            // current dailies or one already handled by an earlier call gives nothing.
            if (objective.IsComplete() && ActiveWatcher.Contains(objective) && CurrentDailyQuests.Contains(objective))
            {
                ActiveWatcher.Remove(objective);
                CurrentDailyQuests.Remove(objective);

                DailyQuestDescriptor descriptor = GetDailyQuestDescriptor(objective);
                descriptor.m_questReward.GiveReward();
                MightyMenuSystem.Instance.UpdateCurrencyUI();
                // Notifies after the reward and passes the objective, so daily-count objectives
                // such as Complete_X_DailyQuest advance; the save that follows stores the removals
                // and any new count.
                NotifyProgression(TrackedProgressionValue.DailyQuestCompleted, objective);
                IsDirty = true;
                SaveManager.Instance.Save(this);
            }
        }

        /// <summary>
        /// Removes the objective only from the active list, which drops it from saves; if it is a
        /// daily, its saved index becomes -1 and it is not restored on load.
        /// </summary>
        public void CancelObjective(ProgressionObjective objective)
        {
            if (ActiveWatcher.Contains(objective))
            {
                ActiveWatcher.Remove(objective);
            }
        }

        public DailyQuestDescriptor GetDailyQuestDescriptor(string guid)
        {
            DailyQuestDescriptor descriptor = m_AllDailyQuestDescriptor.Find(dq => dq.Guid == guid);
            return descriptor;
        }
        public DailyQuestDescriptor GetDailyQuestDescriptor(ProgressionObjective obj)
        {
            DailyQuestDescriptor descriptor = m_AllDailyQuestDescriptor.Find(dq => dq.Guid == obj.QuestGUID);
            return descriptor;
        }

        #region Daily Quest

        public List<ProgressionWatcher> CurrentDailyQuests
        {
            get
            {
                return m_CurrentDailyQuests;
            }
        }

        public double LastDailyQuestReset
        {
            get { return m_lastDailyQuestReset; }
        }

        private bool DoesDailyNeedRefresh()
        {
            // True once the time left, cut to whole seconds, is zero or below, which also covers
            // having less than one second left.
            return GetTimeSpan() <= TimeSpan.Zero;
        }

        public TimeSpan GetTimeSpan()
        {
            DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            origin = origin.AddSeconds(m_lastDailyQuestReset);
            // The time left is 24 hours minus the time since the last reset; for example, a reset
            // 10 hours ago gives 14:00:00 and one 30 hours ago gives -6:00:00.
            TimeSpan diff = new TimeSpan(24, 0, 0) - (DateTime.Now - origin);
            // Rebuilding from hours, minutes and seconds drops whole days and fractions of a
            // second; a negative span has no positive parts, so the result stays at or below zero.
            diff = new TimeSpan(diff.Hours, diff.Minutes, diff.Seconds);
            return diff;
        }

        private void RefillAllDailyQuests()
        {
            for (var index = 0; index < m_CurrentDailyQuests.Count; index++)
            {
                var activeDaily = m_CurrentDailyQuests[index];
                RemoveWatcher(activeDaily);
            }

            m_CurrentDailyQuests.Clear();
            var r = new System.Random();
            var indices = new List<int>();
            var max = m_AllDailyQuestDescriptor.Count;
            for (var i = 0; i < c_nbDailyQuest; i++)
            {
                var n = r.Next(max);
                // Redraws until the index is unused, but only while fewer indexes are taken than
                // there are descriptors; for example, with two descriptors the third pick can
                // repeat one.
                if (indices.Contains(n) && indices.Count < max)
                {
                    do
                    {
                        n = r.Next(max);
                    } while (indices.Contains(n));
                }

                DailyQuestDescriptor descriptor = m_AllDailyQuestDescriptor[n];

                ProgressionObjective objective = descriptor.InstaciateQuest();
                AddWatcher(objective);
                m_CurrentDailyQuests.Add(objective);

                indices.Add(n);
            }

            // The reset time is stamped after the draw and saved at once, so the next 24-hour
            // window starts now.
            m_lastDailyQuestReset = DateTime.Now.GetUnixEpoch();
            IsDirty = true;
            SaveManager.Instance.Save(this);
        }

        public void CheckDailyQuests()
        {
            if (DoesDailyNeedRefresh())
            {
                RefillAllDailyQuests();
            }
        }

        #endregion

        public override SavableData GetSavableObject()
        {
            // The same MonitorSavable is cleared and refilled on each call, so the returned object
            // changes at the next save.
            m_savable.m_watchersList.Clear();
            m_savable.m_currentDailyQuestIndexes.Clear();

            var count = m_activeWatchers.Count;
            for (var i = 0; i < count; i++)
            {
                m_savable.m_watchersList.Add(m_activeWatchers[i].GetSavableObject());
            }

            count = m_CurrentDailyQuests.Count;
            for (var i = 0; i < count; i++)
            {
                var watcher = m_CurrentDailyQuests[i];
                var foundIndex = -1;
                for (var j = 0; j < m_activeWatchers.Count; j++)
                {
                    if (watcher == m_activeWatchers[j])
                    {
                        foundIndex = j;
                        break;
                    }
                }

                m_savable.m_currentDailyQuestIndexes.Add(foundIndex);
            }

            m_savable.m_lastDailyQuestsReset = m_lastDailyQuestReset;
            return m_savable;
        }

        public override void SetupFromSavableObject(SavableData source)
        {
            // Clearing and Initialize run first, so loading does not add to watchers from before.
            m_activeWatchers.Clear();
            m_CurrentDailyQuests.Clear();
            m_watcherDictionnary.Clear();
            Initialize();

            MonitorSavable dataSource = (MonitorSavable)source;
            int n = dataSource.m_watchersList.Count;
            for (int i = 0; i < n; i++)
            {
                ProgressionWatcher watcher = WatcherData.GetWatcherFromData((WatcherData)dataSource.m_watchersList[i]);
                // Watchers are added in saved order, so their positions in the active list match
                // the saved daily indexes.
                AddWatcher(watcher);
            }

            if (dataSource.m_currentDailyQuestIndexes != null)
            {
                n = dataSource.m_currentDailyQuestIndexes.Count;
                for (int i = 0; i < n; i++)
                {
                    var index = dataSource.m_currentDailyQuestIndexes[i];
                    if (index < 0)
                        continue;
                    var watcher = m_activeWatchers[index];
                    m_CurrentDailyQuests.Add(watcher);
                }

                // The reset time is read only when the index list is present; otherwise it keeps
                // its earlier value.
                m_lastDailyQuestReset = dataSource.m_lastDailyQuestsReset;
            }
        }
    }

    [Serializable]
    public class MonitorSavable : SavableData
    {
        public List<SavableData> m_watchersList = new List<SavableData>();
        public List<int> m_currentDailyQuestIndexes = new List<int>();
        public double m_lastDailyQuestsReset = -1;
    }
}
