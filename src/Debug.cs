using UnityEngine;

/// <summary>
/// The project's log entry point. Being in the global namespace it is picked before
/// UnityEngine.Debug in every file that imports UnityEngine at the top, so project logs all go
/// through here and on to the engine's log.
/// </summary>
public static class Debug
{
    public static void LogError(object message)
    {
        UnityEngine.Debug.LogError(message);
    }

    public static void LogError(object message, Object context)
    {
        UnityEngine.Debug.LogError(message, context);
    }

    public static void LogErrorFormat(string format, params object[] args)
    {
        UnityEngine.Debug.LogError(string.Format(format, args));
    }

    public static void LogErrorFormat(Object context, string format, params object[] args)
    {
        UnityEngine.Debug.LogError(string.Format(format, args), context);
    }

    public static void LogWarning(object message)
    {
        UnityEngine.Debug.LogWarning(message);
    }

    public static void LogWarning(object message, Object context)
    {
        UnityEngine.Debug.LogWarning(message, context);
    }

    public static void LogWarningFormat(string format, params object[] args)
    {
        UnityEngine.Debug.LogWarning(string.Format(format, args));
    }

    /// <summary>
    /// Debug drawing only shows in the editor's scene view; the ray ends at start + dir.
    /// </summary>
    public static void DrawRay(Vector3 start, Vector3 dir, Color color)
    {
        UnityEngine.Debug.DrawLine(start, start + dir, color);
    }
}
