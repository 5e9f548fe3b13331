namespace WelroLor
{
    /// <summary>
    /// Kind of preset environment element; Null is no element.
    /// </summary>
    public enum EnvironmentAliases
    {
        Null,
        Floor,
        Wall,
        WallDeep,
        Pillar,
        PillarDeep,
        Cliff,
        Bridge,
        BridgeStart,
        BridgeCliff,
        Deep,
        Roof,
        Prop,
        Destructible,
        Landmark,
        Teleport,
        Animated
    }
}
