namespace WelroLor
{
    /// <summary>
    /// Scene-load completion callback (LoadScene.StartLoadScene).
    /// </summary>
    public delegate void OnSceneLoaded();
}
