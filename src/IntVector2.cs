using System;

/// <summary>
/// Integer 2D coordinate (tile and room indices).
/// </summary>
[Serializable]
public class IntVector2
{
    public int x;
    public int y;

    public IntVector2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// A new (1, 1) on every call, so changing it does not change the next one.
    /// </summary>
    public static IntVector2 One
    {
        get { return new IntVector2(1, 1); }
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }
}
