// Stand-in for the AppLovin SDK's legacy Unity plugin (the static AppLovin class) and the
// AppLovinManager bridge that names the GameObject receiving its events. Rewarded videos load at
// once and a shown one plays to the end; events go to the listener by SendMessage, as the plugin's are.
using UnityEngine;

public static class AppLovinManager
{
    internal static string listener;

    public static void Initialize(string gameObjectName)
    {
        Debug.Log("[AppLovin] Initialize listener=" + gameObjectName);
        listener = gameObjectName;
    }

    public static void SetMute()
    {
        Debug.Log("[AppLovin] SetMute");
    }
}

public static class AppLovin
{
    static bool loaded;

    public static void LoadRewardedInterstitial()
    {
        Debug.Log("[AppLovin] LoadRewardedInterstitial");
        EngineLoop.RunOnMainThread(() =>
        {
            loaded = true;
            Send("LOADEDREWARDED");
        });
    }

    public static bool IsIncentInterstitialReady()
    {
        return loaded;
    }

    public static void ShowRewardedInterstitial()
    {
        Debug.Log("[AppLovin] ShowRewardedInterstitial");
        EngineLoop.RunOnMainThread(() =>
        {
            loaded = false;
            Send("HIDDENREWARDED");
        });
    }

    static void Send(string ev)
    {
        GameObject go = string.IsNullOrEmpty(AppLovinManager.listener) ? null : GameObject.Find(AppLovinManager.listener);
        if (go != null) go.SendMessage("onAppLovinEventReceived", ev, SendMessageOptions.DontRequireReceiver);
    }
}
