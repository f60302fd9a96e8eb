/*
 * Extends the FingerGestures screen raycaster to test a touch point against several cameras, each
 * with its own layer mask, and to report the first one that hits. Start fills the camera list with
 * Camera.main and an empty mask (0) when none was set in the inspector. Raycast and GetHitCamera
 * both walk the list in order and share the per-camera helper. That helper tries a 2D point test
 * for orthographic cameras when UsePhysics2D is set, then a 3D ray or sphere cast. AddRefCamera
 * appends and InsertRefCamera prepends, giving the new camera lowest or highest priority.
 */
using System;
using UnityEngine;

[Serializable]
public class RefCamera
{
    public Camera camera;
    public LayerMask detectLayerMask;

    public RefCamera(Camera camera, LayerMask detectLayerMask)
    {
        this.camera = camera;
        this.detectLayerMask = detectLayerMask;
    }

}


[AddComponentMenu("FingerGestures/Components/Custom/Screen Raycaster")]
public class CustomScreenRaycaster : ScreenRaycaster
{
    /// <summary>
    /// Array order is priority order: the first usable camera whose cast hits wins.
    /// </summary>
    public RefCamera[] refCameras;

    // タッチ位置からカメラを割り出す
    public Camera GetHitCamera(Vector2 touchPosition)
    {
        foreach (RefCamera rc in refCameras)
        {
            ScreenRaycastData hitData;

            // null or disabled
            Camera cam = rc.camera;
            LayerMask detectLayerMask = rc.detectLayerMask;

            // The implicit bool on a Unity object is false for both null and destroyed cameras.
            if (!cam || !cam.enabled)
                continue;

            // GameObject is disabled
            if (!cam.gameObject.activeInHierarchy)
                continue;

            // Returns on the first hit, so later cameras are never tested.
            if (Raycast(cam, detectLayerMask, touchPosition, out hitData))
            {
                return cam;
            }
        }

        return null;
    }

    void Start()
    {
        if (refCameras == null || refCameras.Length == 0)
        {
            refCameras = new RefCamera[1];
            // Camera.main can be null when no camera carries the MainCamera tag; the null check in
            // the loops then skips this entry.
            refCameras[0] = new RefCamera(Camera.main, 0); ;
        }
    }

    public override bool Raycast(Vector2 screenPos, out ScreenRaycastData hitData)
    {
        for (int i = 0; i < refCameras.Length; ++i)
        {
            Camera cam = refCameras[i].camera;
            LayerMask detectLayerMask = refCameras[i].detectLayerMask;

            // null or disabled
            if (!cam || !cam.enabled)
                continue;

            // GameObject is disabled
            if (!cam.gameObject.activeInHierarchy)
                continue;

            if (Raycast(cam, detectLayerMask, screenPos, out hitData))
            {
                return true;
            }
        }

        // An out parameter must be assigned on every path; an empty struct marks "no hit".
        hitData = new ScreenRaycastData();
        return false;
    }

    bool Raycast(Camera cam, LayerMask detectLayerMask, Vector2 screenPos, out ScreenRaycastData hitData)
    {
        Ray ray = cam.ScreenPointToRay(screenPos);

        bool hitAnything = false;

        hitData = new ScreenRaycastData();

        if (UsePhysics2D && cam.orthographic)
        {
            // Nasty workaround for 2D hit detection with orthographic cameras
            Vector3 vp = cam.ScreenToViewportPoint(screenPos);

            // Viewport coordinates outside 0..1 mean the point lies outside this camera's view;
            // e.g. vp.x of 1.2 skips the 2D test.
            if (!(vp.x < 0 || vp.x > 1 || vp.y < 0 || vp.y > 1))
            {
                // A zero direction makes this a point query at the ray origin rather than a cast
                // along a line.
                hitData.Hit2D = Physics2D.Raycast(ray.origin, Vector2.zero, float.PositiveInfinity, detectLayerMask);
                if (hitData.Hit2D.collider)
                {
                    hitData.Is2D = true;
                    hitAnything = true;
                }
            }
        }

        // no need to perfom a 3D raycast ray if we already have a 2D hit
        if (!hitAnything)
        {
            hitData.Is2D = false;

            // RayThickness is treated as a diameter, so 0.2 gives a sphere radius of 0.1.
            if (RayThickness > 0)
            {
                hitAnything = Physics.SphereCast(ray, 0.5f * RayThickness, out hitData.Hit3D, float.PositiveInfinity, detectLayerMask);
            }
            else
            {
                hitAnything = Physics.Raycast(ray, out hitData.Hit3D, float.PositiveInfinity, detectLayerMask);
            }
        }

        return hitAnything;
    }

    public void AddRefCamera(Camera addCamera, int addLayerMask)
    {
        // The scan stops at whichever comes first, a null slot to reuse or an entry for the same
        // camera, whose mask alone is replaced.
        foreach (RefCamera rc in refCameras)
        {
            if (rc.camera == null)
            {
                rc.camera = addCamera;
                rc.detectLayerMask = addLayerMask;
                return;
            } else if(rc.camera.Equals(addCamera))
            {
                rc.detectLayerMask = addLayerMask;
                return;
            }
        }

        // Rebuilding through a List puts the new entry last, the lowest priority.
        var refCameraList = new System.Collections.Generic.List<RefCamera>(refCameras);
        refCameraList.Add(new RefCamera(addCamera, addLayerMask));
        refCameras = refCameraList.ToArray();
    }

    public void InsertRefCamera(Camera addCamera, int addLayerMask)
    {
        // The same scan as AddRefCamera, so a reused slot or existing entry keeps its position
        // instead of moving to the front.
        foreach (RefCamera rc in refCameras)
        {
            if (rc.camera == null)
            {
                rc.camera = addCamera;
                rc.detectLayerMask = addLayerMask;
                return;
            }
            else if (rc.camera.Equals(addCamera))
            {
                rc.detectLayerMask = addLayerMask;
                return;
            }
        }

        var refCameraList = new System.Collections.Generic.List<RefCamera>(refCameras);
        // Index 0 makes the new camera the first one tested.
        refCameraList.Insert(0, new RefCamera(addCamera, addLayerMask));
        refCameras = refCameraList.ToArray();
    }
}
