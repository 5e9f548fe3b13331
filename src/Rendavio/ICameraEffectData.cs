namespace Rendavio
{
    /// <summary>
    /// Parameters of one camera effect; each effect casts it to its own data type.
    /// </summary>
    public interface ICameraEffectData
    {
    }
}
