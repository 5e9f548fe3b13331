namespace WelroLor
{
    /// <summary>
    /// Preferred render resolution; the value is the pixel height MightyDeviceParams asks the
    /// screen for.
    /// </summary>
    public enum DisplayResolution
    {
        HD_P = 720
    }
}
