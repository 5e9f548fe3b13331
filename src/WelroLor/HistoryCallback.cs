namespace WelroLor
{
    /// <summary>
    /// Menu history (back stack) entry callback.
    /// </summary>
    public delegate void HistoryCallback();
}
