// Part of the Unity stand-in: colliders and Physics.Raycast against the enabled box colliders of
// active objects.
namespace UnityEngine
{
    /// <summary>
    /// Raycast asks Engine for the live colliders, skips disabled ones and keeps the nearest hit
    /// within the given distance. Only BoxCollider can be hit: it slab-tests the ray in the box's
    /// local space and refuses hits that start inside. The base Collider never reports a hit,
    /// unlike Unity, where every collider shape can be hit.
    /// </summary>
    public class Collider : Component
    {
        [SerializeField] internal bool m_enabled = true;

        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        /// <summary>Distance along the ray to this collider's surface, when the ray hits it from outside.</summary>
        internal virtual bool Intersect(Ray p_ray, out float p_distance)
        {
            p_distance = 0f;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public Vector3 extents { get { return size * 0.5f; } set { size = value * 2f; } }

        public override Bounds bounds
        {
            get { return Renderer.TransformBounds(new Bounds(center, size), transform.localToWorldMatrix); }
        }

        internal override bool Intersect(Ray p_ray, out float p_distance)
        {
            p_distance = 0f;
            Matrix4x4 to_local = transform.worldToLocalMatrix;
            Vector3 origin = to_local.MultiplyPoint3x4(p_ray.origin);
            Vector3 dir = to_local.MultiplyVector(p_ray.direction);
            Vector3 min = center - extents, max = center + extents;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = dir[axis];
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (o < min[axis] || o > max[axis]) return false;
                    continue;
                }
                float t1 = (min[axis] - o) / d, t2 = (max[axis] - o) / d;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            if (near > far || near < 0f) return false;
            p_distance = near;
            return true;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        public static bool Raycast(Ray p_ray, out RaycastHit p_hit)
        {
            return Raycast(p_ray, out p_hit, float.PositiveInfinity);
        }

        /// <summary>The nearest enabled collider of an active object along the ray.</summary>
        public static bool Raycast(Ray p_ray, out RaycastHit p_hit, float p_distance)
        {
            p_hit = new RaycastHit();
            bool found = false;
            float best = p_distance;
            foreach (Collider c in Engine.LiveComponents<Collider>())
            {
                float d;
                if (!c.m_enabled || !c.Intersect(p_ray, out d) || d > best) continue;
                best = d;
                found = true;
                p_hit = new RaycastHit { collider = c, distance = d, point = p_ray.GetPoint(d) };
            }
            return found;
        }
    }
}
