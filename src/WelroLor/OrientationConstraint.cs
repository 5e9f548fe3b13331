using System;

namespace WelroLor
{
    /// <summary>
    /// Cardinal yaws a preset element may be placed at, as a flag set; None leaves the
    /// orientation free.
    /// </summary>
    [Flags]
    public enum OrientationConstraint
    {
        None = 0,
        North = 1 << 0,
        East = 1 << 1,
        South = 1 << 2,
        West = 1 << 3
    }
}
