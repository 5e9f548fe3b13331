namespace WelroLor
{
    /// <summary>
    /// Build index of each scene (cast to and from Scene.buildIndex). The main scene, which
    /// holds MainProcess and stays loaded, is 0; None matches no scene.
    /// </summary>
    public enum ScenesIndex
    {
        None = -1,
        MainScene = 0,
        Login = 1,
        Menu = 2,
        Loading = 3,
        Game_Story = 4,
        Game_Rift = 5,
        Game_Tutorial = 6
    }
}
