/*
 * Thin wrappers over Unity's log calls, plus a float comparison with a fixed tolerance.
 */
using UnityEngine;

public static class CommonFunction
{
    public static void DebugMsg(string msg)
    {
        Debug.Log(msg);
    }

    public static void DebugWarning(string msg)
    {
        Debug.LogWarning(msg);
    }

    public static void DebugError(string msg)
    {
        Debug.LogError(msg);
    }

    public static bool ValueEqual(float a, float b)
    {
        // Absolute tolerance: 1.00005 and 1.0 compare equal, 1.0002 and 1.0 do not.
        return System.Math.Abs(a - b) < 0.0001f;
    }
}
