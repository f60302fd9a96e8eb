// Stand-in for the maker's native activity bridge PluginActivity (the photo picker). The picked
// photo is a blank image written to the cache folder.
using System;
using System.IO;
using UnityEngine;

public class PluginActivity
{
    const int PhotoSize = 256;

    static PluginActivity _instance;

    public static PluginActivity instance
    {
        get { return _instance ?? (_instance = new PluginActivity()); }
    }

    /// <summary>On the next frame the callback gets the path of a blank PNG and true.</summary>
    public void accessCameraRoll(Action<string, bool> callback)
    {
        Debug.Log("[PluginActivity] accessCameraRoll");
        EngineLoop.RunOnMainThread(() =>
        {
            string path = Path.Combine(Application.temporaryCachePath, "camera_roll.png");
            File.WriteAllBytes(path, new Texture2D(PhotoSize, PhotoSize).EncodeToPNG());
            Debug.Log("[PluginActivity] picked " + path);
            if (callback != null)
                callback(path, true);
        });
    }
}
