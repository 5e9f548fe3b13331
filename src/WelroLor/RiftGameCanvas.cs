using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// This class is to handle game mode HUD. There's a better way to insert information in the HUD and that's to further split the HUD into pieces.
    /// At the moment we just want the rift game mode ready before the deadline, that's why we have this monolythic nature of the class.
    /// </summary>
    public class RiftGameCanvas : GameCanvas
    {
        [SerializeField] private RiftProgressBar m_RiftProgressBar;

        protected override void InitializeGameSystemWatchers()
        {
            // Update GUI when game changes.
            MightyRiftGameSystem riftGameSystem = WelroLorSystem.Instance as MightyRiftGameSystem;
            riftGameSystem.RegisterTimerProgressWatcher(new OnTimerProgressChanged(m_RiftProgressBar.OnTimerProgressChanged));
            riftGameSystem.RegisterCompletionProgressWatcher(new OnCompletionProgressChanged(m_RiftProgressBar.OnCompletionProgressChanged));
        }

        /// <summary>
        /// Updates the HUD and shows all the events that were compiled during the update
        /// </summary>
        public override void ManualUpdate()
        {
            // The base also checks IsInitialized, so the check below only guards the rift bar.
            base.ManualUpdate();

            if (!IsInitialized)
                return;

            //Update sub modules
            m_RiftProgressBar.ManualUpdate();
        }
    }
}
