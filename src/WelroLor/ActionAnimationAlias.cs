namespace WelroLor
{
    /// <summary>
    /// Animation a character action plays; NoAnimation (the default) plays none.
    /// </summary>
    public enum ActionAnimationAlias
    {
        NoAnimation,
        Roll,
        Revive,
        Victory_01,
        Charge_Prepare,
        Charge_Movement,
        PrepareAttack_Precharge,
        PrepareAttack_Loop
    }
}
