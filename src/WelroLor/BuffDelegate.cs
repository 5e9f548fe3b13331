namespace WelroLor
{
    /// <summary>
    /// Targetable hook forwarding a buff to GameCharacter.StartBuff.
    /// </summary>
    public delegate void BuffDelegate(BuffData buff);
}
