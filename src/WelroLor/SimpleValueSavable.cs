/*
 * Saved form for watchers whose whole state is one int, alongside the type name kept by
 * WatcherData.
 */
using System;

namespace WelroLor
{
    [Serializable]
    internal class SimpleValueSavable : WatcherData
    {
        public SimpleValueSavable(Type t, int v)
            : base(t)
        {
            Value = v;
        }

        public int Value;
    }
}
