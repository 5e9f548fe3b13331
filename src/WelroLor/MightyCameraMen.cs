namespace WelroLor
{
    /// <summary>
    /// Index of a camera man in MightyCameraManager (4 slots).
    /// </summary>
    public enum MightyCameraMen
    {
        Game = 0,
        Intro = 1,
        BossIntro = 2,
        Outro = 3
    }
}
