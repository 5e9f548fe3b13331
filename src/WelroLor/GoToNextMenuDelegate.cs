namespace WelroLor
{
    /// <summary>
    /// Button callback of the metascore warning popup.
    /// </summary>
    public delegate void GoToNextMenuDelegate();
}
