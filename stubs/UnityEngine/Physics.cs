// Stand-in for UnityEngine's colliders, Physics and Physics2D: raycasts hit only the collider in PhysicsPin.target.
namespace UnityEngine
{
    /// <summary>The collider that raycasts hit, set by the host for the current touch; null hits nothing.</summary>
    public static class PhysicsPin
    {
        public static Component target;

        internal static bool Hits(Component c, int layerMask)
        {
            if (c == null || c.gameObject == null || !c.gameObject.activeInHierarchy) return false;
            if (c is Behaviour b && !b.enabled) return false;
            if (c is Collider col && !col.enabled) return false;
            return (layerMask & (1 << c.gameObject.layer)) != 0;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; } = Vector2.zero;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class CircleCollider2D : Collider2D { }

    public class EdgeCollider2D : Collider2D { }

    public class PolygonCollider2D : Collider2D { }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            // maxDistance is ignored, so the pinned collider is hit however far away it lies,
            // unlike Unity, which misses colliders beyond that distance.
            if (!(PhysicsPin.target is Collider c) || !PhysicsPin.Hits(c, layerMask)) return false;
            // The hit point is where the ray passes closest to the collider's position.
            float along = Vector3.Dot(c.transform.position - ray.origin, ray.direction);
            hitInfo = new RaycastHit { collider = c, point = ray.GetPoint(along > 0f ? along : 0f) };
            return true;
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(ray, out hitInfo, maxDistance, layerMask);
        }
    }

    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            // The direction and distance are ignored and the hit point is the origin itself,
            // unlike Unity, which reports where the ray meets the collider.
            return Pinned(origin, layerMask);
        }

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
        {
            return Pinned(start, layerMask);
        }

        static RaycastHit2D Pinned(Vector2 point, int layerMask)
        {
            if (!(PhysicsPin.target is Collider2D c) || !PhysicsPin.Hits(c, layerMask)) return default(RaycastHit2D);
            return new RaycastHit2D { collider = c, point = point };
        }
    }
}
