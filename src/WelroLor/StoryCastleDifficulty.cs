namespace WelroLor
{
    /// <summary>
    /// Story difficulty. The three difficulties are 0 to 2 (a castle progression keeps
    /// three, MenuStoryQuest cycles them modulo 3) and COUNT is one past the highest.
    /// </summary>
    public enum StoryCastleDifficulty
    {
        NORMAL = 0,
        HARD = 1,
        VERYHARD = 2,
        COUNT = 3
    }
}
