// Stand-in for Unity's 3D physics: plain shape queries on collider bounds, raycasts and trigger
// events, and CharacterController.Move. No dynamics. Written from how Unity behaves; not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    public abstract class Collider : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        [SerializeField] internal bool m_IsTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public abstract Bounds bounds { get; }

        /// <summary>
        /// Rotated shapes become their world axis-aligned box, so overlaps and raycasts test a
        /// larger volume than the oriented shape Unity uses.
        /// </summary>
        internal Bounds WorldBox(Vector3 center, Vector3 size)
        {
            var half = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            var rot = transform.rotation;
            Vector3 ext = Vector3.zero;
            foreach (var axis in new[] { Vector3.right * half.x, Vector3.up * half.y, Vector3.forward * half.z })
            {
                var r = rot * axis;
                ext += new Vector3(Math.Abs(r.x), Math.Abs(r.y), Math.Abs(r.z));
            }
            return new Bounds(transform.TransformPoint(center), ext * 2f);
        }

        /// <summary>Distance along the ray to the shape, or -1. A ray that starts inside misses.</summary>
        internal virtual float Intersect(Ray ray, out Vector3 normal) => Physics.RayBox(ray, bounds, out normal);
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        public override Bounds bounds => WorldBox(m_Center, m_Size);
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        internal float WorldRadius { get { var s = transform.lossyScale; return m_Radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        public override Bounds bounds => new Bounds(transform.TransformPoint(m_Center), Vector3.one * WorldRadius * 2f);
        internal override float Intersect(Ray ray, out Vector3 normal)
        {
            normal = Vector3.zero;
            var c = transform.TransformPoint(m_Center); float r = WorldRadius;
            var oc = ray.origin - c;
            if (oc.sqrMagnitude <= r * r) return -1;
            float b = Vector3.Dot(oc, ray.direction), disc = b * b - (oc.sqrMagnitude - r * r);
            if (disc < 0) return -1;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0) return -1;
            normal = (ray.GetPoint(t) - c).normalized;
            return t;
        }
    }

    /// <summary>
    /// Queries and raycasts test this collider as a box, not the rounded capsule shape Unity uses.
    /// </summary>
    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] int m_Direction = 1;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public int direction { get => m_Direction; set => m_Direction = value; }
        public override Bounds bounds
        {
            get
            {
                var size = Vector3.one * m_Radius * 2f;
                size[m_Direction] = Math.Max(m_Height, m_Radius * 2f);
                return WorldBox(m_Center, size);
            }
        }
    }

    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public bool isGrounded { get; private set; }
        public override Bounds bounds
        {
            get { var size = new Vector3(m_Radius * 2f, Math.Max(m_Height, m_Radius * 2f), m_Radius * 2f); return WorldBox(m_Center, size); }
        }

        /// <summary>Moves the transform; a downward move stops on the first solid collider below.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            var flags = CollisionFlags.None;
            if (motion.y < 0)
            {
                var b = bounds;
                float bottom = b.min.y, stop = float.MinValue;
                foreach (var c in Physics.LiveColliders())
                {
                    if (c == this || c.isTrigger || c.gameObject == gameObject) continue;
                    var o = c.bounds;
                    bool over = b.min.x + motion.x < o.max.x && b.max.x + motion.x > o.min.x && b.min.z + motion.z < o.max.z && b.max.z + motion.z > o.min.z;
                    if (over && o.max.y <= bottom + 1e-4f && o.max.y > bottom + motion.y) stop = Math.Max(stop, o.max.y);
                }
                // Sides and Above are never set here, and sideways or upward motion passes through
                // other colliders. Unity's CharacterController reports and resolves those as well.
                if (stop > float.MinValue) { motion.y = stop - bottom; flags |= CollisionFlags.Below; }
            }
            transform.position += motion;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public const int AllLayers = ~0;
        static readonly HashSet<(Collider, Collider)> _contacts = new HashSet<(Collider, Collider)>();
        internal static void Reset() => _contacts.Clear();

        internal static List<Collider> LiveColliders() => Engine.Live<Collider>().Where(c => c.enabled).ToList();
        static IEnumerable<Collider> InMask(int mask) => LiveColliders().Where(c => (mask & (1 << c.gameObject.layer)) != 0);

        static int Fill(IEnumerable<Collider> found, Collider[] results)
        {
            int n = 0;
            foreach (var c in found) { if (n >= results.Length) break; results[n++] = c; }
            return n;
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results) =>
            OverlapSphereNonAlloc(position, radius, results, AllLayers);
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask) =>
            Fill(InMask(layerMask).Where(c =>
            {
                if (c is SphereCollider s) return (s.bounds.center - position).magnitude <= radius + s.WorldRadius;
                var b = c.bounds;
                var closest = Vector3.Max(b.min, Vector3.Min(b.max, position));
                return (closest - position).magnitude <= radius;
            }), results);

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = AllLayers)
        {
            Vector3 ext = Vector3.zero;
            foreach (var axis in new[] { Vector3.right * halfExtents.x, Vector3.up * halfExtents.y, Vector3.forward * halfExtents.z })
            {
                var r = orientation * axis;
                ext += new Vector3(Math.Abs(r.x), Math.Abs(r.y), Math.Abs(r.z));
            }
            var box = new Bounds(center, ext * 2f);
            return Fill(InMask(mask).Where(c => c.bounds.Intersects(box)), results);
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Hits(ray, maxDistance, layerMask).Any();

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            int n = 0;
            foreach (var h in Hits(ray, maxDistance, layerMask)) { if (n >= results.Length) break; results[n++] = h; }
            return n;
        }

        static IEnumerable<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask)
        {
            foreach (var c in InMask(layerMask))
            {
                float d = c.Intersect(ray, out var normal);
                if (d >= 0 && d <= maxDistance)
                    yield return new RaycastHit { point = ray.GetPoint(d), normal = normal, distance = d, collider = c };
            }
        }

        internal static float RayBox(Ray ray, Bounds b, out Vector3 normal)
        {
            normal = Vector3.zero;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i], lo = b.min[i], hi = b.max[i];
                if (Math.Abs(d) < 1e-8f) { if (o < lo || o > hi) return -1; continue; }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > tmin) { tmin = near; axis = i; sign = d > 0 ? -1 : 1; }
                tmax = Math.Min(tmax, far);
            }
            if (tmin > tmax || tmin < 0 || axis < 0) return -1;
            normal[axis] = sign;
            return tmin;
        }

        /// <summary>The physics step's trigger events: Enter, Stay and Exit to both objects.</summary>
        internal static void Step() =>
            Triggers(LiveColliders(), c => c.isTrigger, (a, b) => a.bounds.Intersects(b.bounds), _contacts, "");

        /// <summary>Pairs that overlap where one is a trigger get Enter, then Stay; pairs that part get Exit.</summary>
        internal static void Triggers<TC>(List<TC> cols, Func<TC, bool> isTrigger, Func<TC, TC, bool> overlap, HashSet<(TC, TC)> contacts, string suffix) where TC : Component
        {
            var now = new HashSet<(TC, TC)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    var a = cols[i]; var b = cols[j];
                    // Unlike Unity, neither collider needs a Rigidbody for a pair to get trigger
                    // messages.
                    if ((isTrigger(a) || isTrigger(b)) && a.gameObject != b.gameObject && overlap(a, b)) now.Add(a._id < b._id ? (a, b) : (b, a));
                }
            foreach (var p in now) Send(p, (contacts.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter") + suffix);
            foreach (var p in contacts.Where(p => !now.Contains(p)).ToList())
                if (p.Item1 && p.Item2) Send(p, "OnTriggerExit" + suffix);
            contacts.Clear();
            contacts.UnionWith(now);
        }

        /// <summary>As in Unity, disabled scripts hear trigger messages too.</summary>
        internal static void Send<TC>((TC, TC) pair, string message) where TC : Component
        {
            foreach (var (self, other) in new[] { (pair.Item1, pair.Item2), (pair.Item2, pair.Item1) })
                foreach (var mb in self.GetComponents<MonoBehaviour>())
                    if (mb._awoken && other) Engine.Call(mb, message, other);
        }
    }
}
