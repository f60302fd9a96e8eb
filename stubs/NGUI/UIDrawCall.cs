// Stand-in for NGUI's UIDrawCall (only its clipping modes) and UIGeometry (the vertex buffers and
// the custom-write hook that widgets expose).
using System.Collections.Generic;
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping
    {
        None = 0,
        TextureMask = 1,
        SoftClip = 3
    }
}

public class UIGeometry
{
    public delegate void OnCustomWrite(List<Vector3> v, List<Vector2> u, List<Color> c, List<Vector3> n, List<Vector4> t, List<Vector4> u2);

    /// <summary>The widget's vertices, in its local space.</summary>
    public List<Vector3> verts = new List<Vector3>();

    public OnCustomWrite onCustomWrite;
}
