// Stand-in for UnityEngine.Application: the player's data folder, an Android device, and what the
// code asks the device to open or quit.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        static string dataFolder;

        public static string persistentDataPath
        {
            get
            {
                if (dataFolder == null) dataFolder = Path.Combine(Path.GetTempPath(), "game-data-" + Environment.ProcessId);
                Directory.CreateDirectory(dataFolder);
                return dataFolder;
            }
            internal set { dataFolder = value; }
        }

        public static string temporaryCachePath
        {
            get
            {
                string path = Path.Combine(persistentDataPath, "cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/'); } }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        public static bool isEditor { get { return false; } }

        public static bool isPlaying { get { return true; } }

        public static bool isMobilePlatform { get { return true; } }

        public static string unityVersion { get { return "2017.4.0f1"; } }

        public static string version { get { return "1.0.0"; } }

        public static int targetFrameRate { get; set; } = 30;

        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        public static bool quitRequested { get; private set; }

        public static void Quit()
        {
            if (quitRequested) return;
            // Only a flag is set and OnApplicationQuit is sent, so unlike Unity the process does
            // not end here; the host's command loop stops once quitRequested is true.
            quitRequested = true;
            Debug.Log("[Application] Quit");
            EngineLoop.SendToAll("OnApplicationQuit", null);
        }

        public static void OpenURL(string url)
        {
            // Only logs the address, where Unity would open it on the device.
            Debug.Log("[Application] OpenURL " + url);
        }

        public static void CaptureScreenshot(string filename)
        {
            string path = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
            File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
            Debug.Log("[Application] CaptureScreenshot " + filename);
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }
    }
}
