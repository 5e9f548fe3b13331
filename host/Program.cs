// The start: plays the engine's part for the first scene and runs frames.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
