// Stand-in for NGUI's NGUITools: the camera that draws a layer, and setting a hierarchy's layer.
using UnityEngine;

public static class NGUITools
{
    /// <summary>The main camera if it draws the layer, else the first enabled camera that does, else null.</summary>
    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        Camera main = Camera.main;
        if (main != null && (main.cullingMask & mask) != 0) return main;
        foreach (Object o in Object.FindObjectsOfType(typeof(Camera)))
        {
            Camera c = (Camera)o;
            if (c.enabled && (c.cullingMask & mask) != 0) return c;
        }
        return null;
    }

    /// <summary>Puts every child of t (at any depth) on the layer; t itself is left as it is.</summary>
    public static void SetChildLayer(Transform t, int layer)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            child.gameObject.layer = layer;
            SetChildLayer(child, layer);
        }
    }
}
