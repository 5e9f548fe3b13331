namespace Rendavio
{
    /// <summary>
    /// Replaces AndroidBackButton's quit popup while set.
    /// </summary>
    public delegate void AndroidBackButtonCallback();
}
