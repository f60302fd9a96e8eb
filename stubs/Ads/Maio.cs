// Stand-in for the maio SDK's Unity plugin (the static Maio class): it starts at once, can always
// show, and a shown video plays to the end.
using System;
using UnityEngine;

public static class Maio
{
    public enum FailReason
    {
        Unknown
    }

    const string Zone = "default";
    static bool started;

    public static event Action OnInitialized;
    public static event Action<string, bool> OnChangedCanShow;
    public static event Action<string> OnStartAd;
    public static event Action<string, int, bool, string> OnFinishedAd;
    public static event Action<string> OnClickedAd;
    public static event Action<string> OnClosedAd;
    public static event Action<string, FailReason> OnFailed;

    public static void SetAdTestMode(bool adTestMode)
    {
        Debug.Log("[Maio] SetAdTestMode " + adTestMode);
    }

    /// <summary>OnInitialized and OnChangedCanShow arrive on the next frame.</summary>
    public static void Start(string mediaId)
    {
        Debug.Log("[Maio] Start " + mediaId);
        EngineLoop.RunOnMainThread(() =>
        {
            started = true;
            OnInitialized?.Invoke();
            OnChangedCanShow?.Invoke(Zone, true);
        });
    }

    public static bool CanShow()
    {
        return started;
    }

    /// <summary>On the next frame the video starts, finishes unskipped and closes.</summary>
    public static void Show()
    {
        Debug.Log("[Maio] Show");
        EngineLoop.RunOnMainThread(() =>
        {
            if (!started)
            {
                OnFailed?.Invoke(Zone, FailReason.Unknown);
                return;
            }
            OnStartAd?.Invoke(Zone);
            OnFinishedAd?.Invoke(Zone, 30, false, string.Empty);
            OnClosedAd?.Invoke(Zone);
        });
    }
}
