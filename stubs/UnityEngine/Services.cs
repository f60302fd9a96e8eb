// Stand-in for Unity Ads, Unity Analytics, AndroidJavaObject and StackTraceUtility (answer at once, log what was asked).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>There is no Java: each call is logged and does nothing.</summary>
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            Debug.Log("[AndroidJavaObject] new " + className + "(" + Join(args) + ")");
        }

        public void Call(string methodName, params object[] args)
        {
            Debug.Log("[AndroidJavaObject] " + className + "." + methodName + "(" + Join(args) + ")");
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Call(methodName, args);
            // Returns default(T) without reaching Java, whereas Unity returns the result of the
            // Java method.
            return default(T);
        }

        public void Dispose() { }

        static string Join(object[] args)
        {
            return args == null ? "" : string.Join(", ", args.Select(a => a == null ? "null" : a.ToString()));
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace()
        {
            return new System.Diagnostics.StackTrace(1, true).ToString();
        }
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed = 0,
        Skipped = 1,
        Finished = 2
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    /// <summary>An ad is always ready, and a shown movie finishes on the next frame.</summary>
    public static class Advertisement
    {
        public static bool isSupported { get { return true; } }

        public static bool isInitialized { get { return true; } }

        /// <summary>
        /// Always true in this stub, whereas Unity Ads answers according to whether an ad for the
        /// placement is ready.
        /// </summary>
        public static bool IsReady() { return true; }

        public static bool IsReady(string placementId) { return true; }

        public static void Show() { Show(null, null); }

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("[Ads] Show " + (placementId ?? "default"));
            Action<ShowResult> callback = options?.resultCallback;
            // No ad is shown here: the callback only ever gets Finished, through
            // EngineLoop.RunOnMainThread, while a real ad can also report Skipped or Failed.
            if (callback != null) EngineLoop.RunOnMainThread(() => callback(ShowResult.Finished));
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0,
        NotInitialized = 1,
        AnalyticsDisabled = 2,
        TooManyItems = 3,
        SizeLimitReached = 4,
        TooManyRequests = 5,
        InvalidData = 6,
        UnsupportedPlatform = 7
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string fields = eventData == null ? "" : string.Join(", ", eventData.Select(kv => kv.Key + ": " + kv.Value));
            Debug.Log("[Analytics] " + customEventName + " {" + fields + "}");
            return AnalyticsResult.Ok;
        }
    }
}
