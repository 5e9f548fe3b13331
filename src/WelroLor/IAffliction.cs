namespace WelroLor
{
    /// <summary>
    /// A status effect instance on a character (stun, hook, damage over time...): started with its
    /// source's stats and report, updated each frame while active, stopped cosmetically, reused
    /// after Reset.
    /// </summary>
    public interface IAffliction
    {
        void Start(GameCharacter character, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId);
        void Update(GameCharacter character);
        void StopCosmetics(GameCharacter character);
        void Reset();
        bool IsActive();

        /// <summary>
        /// Progress of the effect in [0, 1].
        /// </summary>
        float GetProgress();

        bool IsSharingSameData(AfflictionData afflictionData);
        bool IsSharingSameSource(ushort sourceId);
        void RegisterAlterationStartedWatcher(OnAlterationStarted watcher);
        void RegisterAlterationStoppedWatcher(OnAlterationStopped watcher);
    }
}
