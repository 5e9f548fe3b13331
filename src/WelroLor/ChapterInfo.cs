/*
 * Holds display data for a game chapter and its objectives as plain settable properties. Rank is
 * fixed at -1, and AvailableInHours is the distance from StartDate to now in whole hours.
 */
using System;
using System.Collections.Generic;

namespace WelroLor
{
    public class ObjectiveInfo
    {
        public string Action;

        public string Target;

        public int Count;

        public int Current;
    }

    public class ChapterInfo
    {
        public ChapterInfo()
        {
        }

        public string Name { get; set; }
        public string Title { get; set; }
        public int RewardGp { get; set; }
        public int Rank { get { return -1; } }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }

        public bool IsAvailable { get; set; }
        public bool IsCleared { get; set; }
        public bool IsCurrent { get; set; }

        public List<ObjectiveInfo> Objectives { get; set; }

        /// <summary>
        /// Truncates the absolute hour distance and adds one, so the result is at least 1 whether
        /// StartDate is past or future. For example, a start 2.5 hours away gives 2 + 1 = 3.
        /// </summary>
        public int AvailableInHours
        {
            get
            {
                var started = DateTime.Now.Subtract(StartDate);
                return (int)Math.Abs(started.TotalHours) + 1;
            }
        }
    }
}
