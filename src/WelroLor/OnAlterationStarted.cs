using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Alteration start watcher; returns the progress/stop watchers through out parameters.
    /// </summary>
    public delegate void OnAlterationStarted(Sprite alterationIcon, out OnAlterationProgressChanged progressChangedWatcher, out OnAlterationStopped alterationStoppedWatcher);
}
