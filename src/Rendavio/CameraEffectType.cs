namespace Rendavio
{
    /// <summary>
    /// Camera effects known to CameraEffects, which indexes them by their int value.
    /// </summary>
    public enum CameraEffectType
    {
        Shake = 0
    }
}
