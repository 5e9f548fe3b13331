namespace WelroLor
{
    /// <summary>
    /// Targetable hook starting a speed alteration.
    /// </summary>
    public delegate void StartMovementAlterationDelegate(MovementEffectData movementAlterationData, ushort sourceId);
}
