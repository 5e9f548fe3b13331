namespace WelroLor
{
    /// <summary>
    /// Targetable hook stopping a speed alteration.
    /// </summary>
    public delegate void StopMovementAlterationDelegate(MovementEffectData movementAlterationData, ushort sourceId);
}
