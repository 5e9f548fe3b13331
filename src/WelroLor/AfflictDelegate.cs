namespace WelroLor
{
    /// <summary>
    /// Targetable hook forwarding an affliction to CharacterAfflictionComponent.Afflict.
    /// </summary>
    public delegate void AfflictDelegate(AfflictionData afflictionData, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId);
}
