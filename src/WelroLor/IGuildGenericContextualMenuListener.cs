namespace WelroLor
{
    /// <summary>
    /// A guild menu that opens the guild context menus (marker: nothing is called through it).
    /// </summary>
    public interface IGuildGenericContextualMenuListener
    {
    }
}
