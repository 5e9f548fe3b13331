namespace WelroLor
{
    /// <summary>
    /// Extra attach point for a VFX besides the gear slots. The value indexes
    /// InGameVisualComponent.ExoticBoneName.BoneNames: None is 0, and 1 is the trike canon head.
    /// </summary>
    public enum ExoticAttachSlot
    {
        None = 0,
        TrikeCanon = 1
    }
}
