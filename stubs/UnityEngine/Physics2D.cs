// Stand-in for Unity's 2D physics: box and capsule colliders as rectangles in the XY plane,
// raycasts, trigger events, and Rigidbody2D moves applied in the physics step (a downward move
// stops on a solid collider). No dynamics. Written from how Unity behaves; not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Collider2D collider { get; internal set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;
    }

    public abstract class Collider2D : Behaviour
    {
        [SerializeField] internal bool m_IsTrigger;
        [SerializeField] internal Vector2 m_Offset;
        [SerializeField] internal Vector2 m_Size = new Vector2(1, 1);
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }
        public Vector2 size { get => m_Size; set => m_Size = value; }
        public Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                var c = transform.position + new Vector3(m_Offset.x * s.x, m_Offset.y * s.y, 0);
                // The transform's rotation is ignored, so a rotated collider keeps an unrotated
                // rectangle, unlike in Unity.
                return new Bounds(new Vector3(c.x, c.y, 0), new Vector3(Math.Abs(m_Size.x * s.x), Math.Abs(m_Size.y * s.y), 0));
            }
        }
    }

    public class BoxCollider2D : Collider2D { }
    public class CapsuleCollider2D : Collider2D { }

    public class Rigidbody2D : Component
    {
        internal Vector2? _target;
        public Vector2 position
        {
            get => transform.position;
            set { var p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }
        public void MovePosition(Vector2 position) => _target = position;
    }

    public static class Physics2D
    {
        public static bool queriesStartInColliders = true;
        public const int DefaultRaycastLayers = ~4;
        static readonly HashSet<(Collider2D, Collider2D)> _contacts = new HashSet<(Collider2D, Collider2D)>();
        internal static void Reset() => _contacts.Clear();

        static List<Collider2D> Live() => Engine.Live<Collider2D>().Where(c => c.enabled).ToList();

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Fill(Cast(origin, direction, distance, c => (layerMask & (1 << c.gameObject.layer)) != 0), results);

        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity) =>
            Fill(Cast(origin, direction, distance, c =>
                (contactFilter.useTriggers || !c.isTrigger) &&
                (!contactFilter.useLayerMask || (contactFilter.layerMask.value & (1 << c.gameObject.layer)) != 0)), results);

        static int Fill(IEnumerable<RaycastHit2D> hits, RaycastHit2D[] results)
        {
            int n = 0;
            foreach (var h in hits) { if (n >= results.Length) break; results[n++] = h; }
            return n;
        }

        static IEnumerable<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, Func<Collider2D, bool> filter)
        {
            var ray = new Ray(new Vector3(origin.x, origin.y, 0), new Vector3(direction.x, direction.y, 0));
            var hits = new List<RaycastHit2D>();
            foreach (var c in Live().Where(filter))
            {
                var b = c.bounds;
                var flat = new Bounds(b.center, new Vector3(b.size.x, b.size.y, 1f));
                bool inside = origin.x >= b.min.x && origin.x <= b.max.x && origin.y >= b.min.y && origin.y <= b.max.y;
                if (inside)
                {
                    if (queriesStartInColliders) hits.Add(new RaycastHit2D { point = origin, normal = -direction.normalized, distance = 0, collider = c });
                    continue;
                }
                float d = Physics.RayBox(ray, flat, out var n);
                if (d >= 0 && d <= distance) hits.Add(new RaycastHit2D { point = ray.GetPoint(d), normal = n, distance = d, collider = c });
            }
            return hits.OrderBy(h => h.distance);
        }

        /// <summary>Applies Rigidbody2D moves, then sends the 2D trigger events.</summary>
        internal static void Step()
        {
            var cols = Live();
            foreach (var body in Engine.Live<Rigidbody2D>().Where(b => b._target.HasValue))
            {
                var from = body.position; var to = body._target.Value;
                body._target = null;
                if (to.y < from.y)
                {
                    var own = cols.Where(c => c.gameObject == body.gameObject && !c.isTrigger).Select(c => c.bounds).ToList();
                    float bottom = own.Count > 0 ? own.Min(b => b.min.y) : from.y;
                    float left = (own.Count > 0 ? own.Min(b => b.min.x) : from.x) + to.x - from.x;
                    float right = (own.Count > 0 ? own.Max(b => b.max.x) : from.x) + to.x - from.x;
                    float drop = to.y - from.y;
                    foreach (var c in cols)
                    {
                        if (c.isTrigger || c.gameObject == body.gameObject) continue;
                        var o = c.bounds;
                        if (left <= o.max.x && right >= o.min.x && o.max.y <= bottom + 1e-4f && o.max.y > bottom + drop) drop = o.max.y - bottom;
                    }
                    to.y = from.y + drop;
                }
                body.position = to;
            }
            // Unlike Unity, trigger pairs here need no Rigidbody2D on either collider.
            Physics.Triggers(cols, c => c.isTrigger, (a, b) => Overlap(a.bounds, b.bounds), _contacts, "2D");
        }

        static bool Overlap(Bounds a, Bounds b) => a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y;
    }
}
