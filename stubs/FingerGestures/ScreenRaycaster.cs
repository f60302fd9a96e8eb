// Stand-in for FingerGestures' ScreenRaycaster and ScreenRaycastData: finds the object under a
// screen point through a camera, with 2D physics for orthographic cameras and 3D physics otherwise.
using UnityEngine;

public struct ScreenRaycastData
{
    public bool Is2D;
    public RaycastHit Hit3D;
    public RaycastHit2D Hit2D;

    /// <summary>The object that was hit, or null.</summary>
    public GameObject GameObject
    {
        get
        {
            if (Is2D) return Hit2D.collider != null ? Hit2D.collider.gameObject : null;
            return Hit3D.collider != null ? Hit3D.collider.gameObject : null;
        }
    }
}

public class ScreenRaycaster : MonoBehaviour
{
    /// <summary>Diameter of the ray; 0 casts a thin ray.</summary>
    public float RayThickness = 0f;

    /// <summary>Orthographic cameras test 2D colliders first.</summary>
    public bool UsePhysics2D = true;

    /// <summary>Casts through the main camera against every layer.</summary>
    public virtual bool Raycast(Vector2 screenPos, out ScreenRaycastData hitData)
    {
        hitData = new ScreenRaycastData();
        Camera cam = Camera.main;
        if (cam == null) return false;
        Ray ray = cam.ScreenPointToRay(screenPos);
        if (UsePhysics2D && cam.orthographic)
        {
            hitData.Hit2D = Physics2D.Raycast(ray.origin, Vector2.zero, float.PositiveInfinity, ~0);
            if (hitData.Hit2D.collider != null)
            {
                hitData.Is2D = true;
                return true;
            }
        }
        if (RayThickness > 0f) return Physics.SphereCast(ray, 0.5f * RayThickness, out hitData.Hit3D, float.PositiveInfinity, ~0);
        return Physics.Raycast(ray, out hitData.Hit3D, float.PositiveInfinity, ~0);
    }
}
