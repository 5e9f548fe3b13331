namespace WelroLor
{
    /// <summary>
    /// A condition of a story objective: true once it holds.
    /// </summary>
    public interface I_Condition
    {
        bool Evaluate();
    }
}
