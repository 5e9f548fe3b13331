namespace WelroLor
{
    /// <summary>
    /// How a cheat shows in the cheat UI.
    /// </summary>
    public enum MightyCheatCodeBehaviorType
    {
        Button,
        Toggle
    }
}
