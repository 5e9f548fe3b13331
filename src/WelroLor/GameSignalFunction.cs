namespace WelroLor
{
    /// <summary>
    /// Handler of a game signal in the mode FSM (m_signals).
    /// </summary>
    public delegate void GameSignalFunction();
}
