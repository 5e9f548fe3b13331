namespace WelroLor
{
    /// <summary>
    /// Comparison a story objective applies to its tracked value.
    /// </summary>
    public enum StoryComparator
    {
        Inferior,
        InferiorEqual,
        Equal,
        SuperiorEqual,
        Superior
    }
}
