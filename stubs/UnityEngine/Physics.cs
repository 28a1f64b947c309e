// Stand-in for the Unity engine (a host these machines lack; see README): colliders and queries.
// Nothing moves by physics; rays and spheres test the colliders' world bounding boxes, so a query
// hits only what colliders in the scene say is there.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        // The collider's box in its own space.
        internal virtual Bounds Local { get { return new Bounds(Vector3.zero, Vector3.one); } }
        public Bounds bounds
        {
            get
            {
                Bounds l = Local;
                var b = new Bounds(transform.TransformPoint(l.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(l.center + Vector3.Scale(l.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }
    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Bounds Local { get { return new Bounds(center, size); } }
    }
    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Bounds Local { get { return new Bounds(center, Vector3.one * radius * 2f); } }
    }
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        internal override Bounds Local
        {
            get
            {
                float d = radius * 2f, h = Math.Max(height, d);
                return new Bounds(center, direction == 0 ? new Vector3(h, d, d) : direction == 2 ? new Vector3(d, d, h) : new Vector3(d, h, d));
            }
        }
    }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        internal override Bounds Local { get { return new Bounds(center, new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f)); } }
        public CollisionFlags Move(Vector3 motion)
        {
            // Unity's Move sweeps the controller, stops or slides at colliders and reports the
            // sides it touched; this stub moves the transform the full motion through anything and
            // always returns None.
            transform.position += motion;
            return CollisionFlags.None;
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider;
        public Vector3 normal;
        public float moveLength;
        public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        static HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();

        // Trigger messages, once a frame after FixedUpdate: a trigger and a character controller whose boxes
        // overlap get OnTriggerEnter (the first frame), OnTriggerStay (after), OnTriggerExit (when they part),
        // each object's scripts with the other collider.
        internal static void Triggers()
        {
            Collider[] all = Colliders(AllLayers).ToArray();
            var now = new HashSet<KeyValuePair<Collider, Collider>>();
            foreach (Collider a in all)
            {
                if (!(a is CharacterController)) continue;
                Bounds ab = a.bounds;
                foreach (Collider b in all)
                {
                    if (b == a || b.gameObject == a.gameObject || !(a.isTrigger || b.isTrigger)) continue;
                    if (b is CharacterController && now.Contains(new KeyValuePair<Collider, Collider>(b, a))) continue;
                    Bounds bb = b.bounds;
                    if (ab.min.x > bb.max.x || bb.min.x > ab.max.x || ab.min.y > bb.max.y || bb.min.y > ab.max.y
                        || ab.min.z > bb.max.z || bb.min.z > ab.max.z) continue;
                    now.Add(new KeyValuePair<Collider, Collider>(a, b));
                }
            }
            HashSet<KeyValuePair<Collider, Collider>> before = touching;
            touching = now;
            foreach (var p in now.ToArray()) Both(p, before.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var p in before)
                if (!now.Contains(p) && p.Key && p.Value && p.Key.enabled && p.Value.enabled
                    && p.Key.gameObject.activeInHierarchy && p.Value.gameObject.activeInHierarchy) Both(p, "OnTriggerExit");
        }
        static void Both(KeyValuePair<Collider, Collider> p, string message)
        {
            if (p.Key && p.Value) Engine.SendMessage(p.Key.gameObject, message, p.Value, SendMessageOptions.DontRequireReceiver);
            if (p.Key && p.Value) Engine.SendMessage(p.Value.gameObject, message, p.Key, SendMessageOptions.DontRequireReceiver);
        }

        const int DefaultRaycastLayers = ~4, AllLayers = -1;

        static IEnumerable<Collider> Colliders(int layerMask)
        {
            return Engine.FindObjects(typeof(Collider)).Cast<Collider>()
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction) { RaycastHit h; return Raycast(origin, direction, out h, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { RaycastHit h; return Raycast(origin, direction, out h, maxDistance, layerMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) { RaycastHit h; return Raycast(ray.origin, ray.direction, out h, maxDistance, layerMask); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] all = RaycastAll(origin, direction, maxDistance, layerMask);
            hitInfo = all.Length > 0 ? all[0] : default(RaycastHit);
            return all.Length > 0;
        }

        /// <summary>Every collider box the ray enters within maxDistance, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            Vector3 d = direction.normalized;
            var hits = new List<RaycastHit>();
            if (d.sqrMagnitude < 1e-10f) return hits.ToArray();
            foreach (Collider c in Colliders(layerMask))
            {
                Bounds b = c.bounds;
                // near starts at 0, so a ray whose origin lies inside a box hits it at distance 0;
                // Unity's raycasts do not detect colliders that contain the origin.
                float near = 0f, far = maxDistance;
                bool miss = false;
                for (int a = 0; a < 3 && !miss; a++)
                {
                    float o = a == 0 ? origin.x : a == 1 ? origin.y : origin.z, v = a == 0 ? d.x : a == 1 ? d.y : d.z;
                    float lo = a == 0 ? b.min.x : a == 1 ? b.min.y : b.min.z, hi = a == 0 ? b.max.x : a == 1 ? b.max.y : b.max.z;
                    if (Math.Abs(v) < 1e-10f) { miss = o < lo || o > hi; continue; }
                    float t1 = (lo - o) / v, t2 = (hi - o) / v;
                    if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                    near = Math.Max(near, t1);
                    far = Math.Min(far, t2);
                    miss = near > far;
                }
                if (miss) continue;
                hits.Add(new RaycastHit { collider = c, distance = near, point = origin + d * near });
            }
            // Hits are sorted nearest first here; Unity's RaycastAll gives no guaranteed order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, AllLayers); }
        /// <summary>Every collider whose box lies within radius of the position.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return Colliders(layerMask).Where(c =>
            {
                Bounds b = c.bounds;
                Vector3 lo = b.min, hi = b.max;
                var p = new Vector3(Mathf.Clamp(position.x, lo.x, hi.x), Mathf.Clamp(position.y, lo.y, hi.y), Mathf.Clamp(position.z, lo.z, hi.z));
                return (p - position).sqrMagnitude <= radius * radius;
            }).ToArray();
        }
    }
}
