/*
 * Logs only in development builds, appending the current stack trace to each message; DEVOUT tells
 * callers whether to build extra debug output.
 */
using System;
using Object = System.Object;
using UnityEngine;

public class MyDebug
{
    private const bool enabled = true;

    public static void Log(string text)
    {
        if (Debug.isDebugBuild)
        {
            string s_text = text;
            s_text += "\n";
            s_text += StackTraceUtility.ExtractStackTrace();
            Debug.Log(s_text);
        }
    }

    public static bool DEVOUT
    {
        get
        {
            return Debug.isDebugBuild && enabled;
        }
    }
}
