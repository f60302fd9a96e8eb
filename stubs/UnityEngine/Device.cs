// Stand-in for UnityEngine's Screen, SystemInfo, Input and TouchScreenKeyboard: a headless phone
// whose touches and keyboard text come from the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// The screen is fixed at 1080 by 1920 pixels and 480 dpi, while Unity reports the real
        /// device's size and density.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static float dpi { get { return 480f; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Headless Android"; } }
        public static string deviceUniqueIdentifier { get { return "headless-" + System.Environment.MachineName; } }
        public static string graphicsDeviceName { get { return "None"; } }
        public static string operatingSystem { get { return "Android OS 8.0.0 / API-26"; } }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        /// <summary>The touches of the current frame, set by the host.</summary>
        public static readonly List<Touch> currentTouches = new List<Touch>();

        public static Touch[] touches { get { return currentTouches.ToArray(); } }

        public static int touchCount { get { return currentTouches.Count; } }

        public static Touch GetTouch(int index) { return currentTouches[index]; }

        /// <summary>
        /// Keys never read as held, pressed or released here, while Unity reports the keyboard's
        /// state.
        /// </summary>
        public static bool GetKey(KeyCode key) { return false; }

        public static bool GetKeyDown(KeyCode key) { return false; }

        public static bool GetKeyUp(KeyCode key) { return false; }

        public static string inputString { get { return ""; } }

        public static Vector3 mousePosition { get; set; }

        /// <summary>
        /// Always false, even while touches are down, while Unity by default reports the first
        /// touch as mouse button 0.
        /// </summary>
        public static bool GetMouseButton(int button) { return false; }
    }

    public class TouchScreenKeyboard
    {
        /// <summary>The keyboard that is open, if any; the host types into it.</summary>
        public static TouchScreenKeyboard current { get; private set; }

        public string text { get; set; }
        bool closed;
        int doneFrame = int.MaxValue;

        public bool done { get { return closed || Time.frameCount >= doneFrame; } }
        public bool wasCanceled { get; private set; }
        public bool active { get { return current == this; } set { if (!value) Close(false); } }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            current = new TouchScreenKeyboard { text = text ?? "" };
            Debug.Log("[Keyboard] open (" + keyboardType + ")");
            return current;
        }

        /// <summary>Types the text; the keyboard is done a frame later, after the code has read the text.</summary>
        public void Type(string value)
        {
            text = value;
            doneFrame = Time.frameCount + 2;
            current = null;
        }

        public void Close(bool canceled)
        {
            closed = true;
            wasCanceled = canceled;
            if (current == this) current = null;
        }
    }
}
