namespace WelroLor
{
    /// <summary>
    /// Type of the default value held by a PropertyInfo.
    /// </summary>
    public enum ContentType
    {
        Int,
        Float,
        String
    }
}
