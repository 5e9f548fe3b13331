namespace WelroLor
{
    /// <summary>
    /// What the animator's state behaviours report to the character they animate.
    /// </summary>
    public interface ICharacterAnimatorCallbacks
    {
        void ActionUpdateFunction(float normalizedTime);
        void AnimLengthFunction(float animDuration);
        void ActionCompleteFunction();
        void DeathCompleteFunction();
        void ReviveCompleteFunction();
        void SpawnCompleteFunction();
    }
}
