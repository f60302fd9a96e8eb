// Stand-in for the maker's native device bridge PluginUtility (share, copy, screenshot saving, review,
// vibration, battery, signal, device ids, safe area). Actions are logged and report success; the
// figures are plain: a full battery not charging, a full signal, no hardware ids, the whole screen.
using System;
using UnityEngine;

public class PluginUtility
{
    static PluginUtility _instance;

    public static PluginUtility instance
    {
        get { return _instance ?? (_instance = new PluginUtility()); }
    }

    public static string BundleVersion
    {
        get { return Application.version; }
    }

    /// <summary>Signal strength, 0 (none) to 4 (full).</summary>
    public static int getConnectLevel()
    {
        return 4;
    }

    /// <summary>Battery level in percent.</summary>
    public static int getCurrentBattery()
    {
        return 100;
    }

    public static bool IsBatteryCharged()
    {
        return false;
    }

    // A headless device has no telephony or network hardware ids.
    public static string getIMEI()
    {
        return string.Empty;
    }

    public static string getIMSI()
    {
        return string.Empty;
    }

    public static string getMacAddress(string interfaceName)
    {
        return string.Empty;
    }

    public static Rect GetSafeArea()
    {
        return new Rect(0f, 0f, Screen.width, Screen.height);
    }

    public static void LaunchReview()
    {
        Debug.Log("[PluginUtility] LaunchReview");
    }

    public static void Vibration(long milliseconds)
    {
        Debug.Log("[PluginUtility] Vibration " + milliseconds + "ms");
    }

    public void Share(string text, string title)
    {
        Debug.Log("[PluginUtility] Share title=" + title + " text=" + text);
    }

    public void CopyText(string text)
    {
        Debug.Log("[PluginUtility] CopyText " + text);
    }

    /// <summary>Reports "SUCCESS" on the next frame, as the camera roll does once the picture is saved.</summary>
    public void SaveScreenShot(string path, Action<string> callback)
    {
        Debug.Log("[PluginUtility] SaveScreenShot " + path);
        if (callback != null)
            EngineLoop.RunOnMainThread(() => callback("SUCCESS"));
    }
}
