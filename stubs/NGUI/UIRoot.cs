// Stand-in for NGUI's UIRoot: the virtual screen size the UI is laid out in, fitted to the real
// screen by width and/or height.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int manualWidth = 1280;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;
    public bool fitWidth = false;
    public bool fitHeight = true;

    /// <summary>The UI's height in its own units for the current screen.</summary>
    public int activeHeight
    {
        get
        {
            float aspect = (float)Screen.width / Screen.height;
            float initial = (float)manualWidth / manualHeight;
            int h;
            if (fitWidth && fitHeight) h = aspect < initial ? Mathf.RoundToInt(manualWidth / aspect) : manualHeight;
            else if (fitWidth) h = Mathf.RoundToInt(manualWidth / aspect);
            else h = manualHeight;
            return Mathf.Clamp(h, minimumHeight, maximumHeight);
        }
    }
}
