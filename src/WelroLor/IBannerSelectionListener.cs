namespace WelroLor
{
    /// <summary>
    /// Told which banner the guild banner picker selected.
    /// </summary>
    public interface IBannerSelectionListener
    {
        void OnBannerSelected(string bannerName);
    }
}
