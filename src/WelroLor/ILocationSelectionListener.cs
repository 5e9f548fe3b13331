namespace WelroLor
{
    /// <summary>
    /// Told which country the guild location picker selected.
    /// </summary>
    public interface ILocationSelectionListener
    {
        void OnLocationSelected(string countryCode, string countryName);
    }
}
