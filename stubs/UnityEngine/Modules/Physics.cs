// Stand-in for the Unity engine physics modules (3D and 2D): Physics queries against the enabled colliders' bounds, colliders, Rigidbody, CharacterController, hits and collisions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4, CollidedSides = 1, CollidedAbove = 2, CollidedBelow = 4 }

    public struct RaycastHit
    {
        internal Collider m_collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_collider;
        public Rigidbody rigidbody => m_collider != null ? m_collider.attachedRigidbody : null;
        public Transform transform => m_collider != null ? (rigidbody != null ? rigidbody.transform : m_collider.transform) : null;
    }

    public struct RaycastHit2D
    {
        internal Collider2D m_collider;
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Vector2 centroid { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider => m_collider;
        public static implicit operator bool(RaycastHit2D hit) => hit.m_collider != null;
    }

    // ---------------- Colliders ----------------
    public class Collider : Component
    {
        static readonly List<Collider> s_all = new List<Collider>();
        internal static List<Collider> Live()
        {
            lock (s_all) { s_all.RemoveAll(c => c == null); return new List<Collider>(s_all); }
        }
        public Collider() { lock (s_all) s_all.Add(this); }

        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // World bounds: each shape gives its own local box.
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds bounds => Geometry.TransformBounds(LocalBounds, transform);

        /// <summary>
        /// Clamps the position to the collider's world-aligned bounds box, so a sphere or capsule
        /// gives a point on its box and not on its surface; Unity computes the closest point on the
        /// real shape.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            var b = bounds;
            return Vector3.Min(Vector3.Max(position, b.min), b.max);
        }
        public Vector3 ClosestPointOnBounds(Vector3 position) => ClosestPoint(position);

        internal bool Active => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }
    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Bounds LocalBounds => new Bounds(center, Vector3.one * radius * 2f);
    }
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;
        internal override Bounds LocalBounds
        {
            get
            {
                var s = Vector3.one * radius * 2f;
                float h = Mathf.Max(height, radius * 2f);
                if (direction == 0) s.x = h; else if (direction == 2) s.z = h; else s.y = h;
                return new Bounds(center, s);
            }
        }
    }

    // ---------------- Rigidbody ----------------
    public class Rigidbody : Component
    {
        /// <summary>
        /// velocity and mass are only stored. Nothing here moves the body or applies gravity, while
        /// Unity's physics step integrates velocity into the position.
        /// </summary>
        public Vector3 velocity;
        public float mass = 1f;
        bool m_sleeping;

        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void WakeUp() => m_sleeping = false;
    }

    // ---------------- CharacterController ----------------
    public class CharacterController : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        public Vector3 center;
        public float skinWidth = 0.08f;
        public float minMoveDistance = 0.001f;
        public Vector3 velocity { get; private set; }
        public bool isGrounded { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        float m_lastMoveTime = -1f;

        internal override Bounds LocalBounds => new Bounds(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));

        // Moves the transform; the controller is grounded when a downward cast from its feet finds another collider within the skin width.
        public CollisionFlags Move(Vector3 motion)
        {
            var before = transform.position;
            // The full motion is applied with no collision response, so the controller passes
            // through colliders. Unity stops and slides it along what it touches. Only
            // CollisionFlags.Below is ever reported, never Sides or Above.
            if (motion.magnitude >= minMoveDistance) transform.position = before + motion;
            float dt = Time.deltaTime;
            velocity = dt > 0f ? (transform.position - before) / dt : Vector3.zero;
            var feet = transform.TransformPoint(center) + Vector3.down * (Mathf.Max(height, radius * 2f) * 0.5f);
            isGrounded = PhysicsQuery.GroundBelow(this, feet, skinWidth + Mathf.Max(0f, -motion.y) + 0.01f);
            collisionFlags = isGrounded ? CollisionFlags.Below : CollisionFlags.None;
            m_lastMoveTime = Time.time;
            return collisionFlags;
        }
    }

    // ---------------- Physics queries ----------------
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static bool queriesHitTriggers = true;

        static readonly HashSet<long> s_ignoredLayers = new HashSet<long>();
        static readonly List<KeyValuePair<Collider, Collider>> s_ignoredPairs = new List<KeyValuePair<Collider, Collider>>();

        /// <summary>
        /// No member of this class adds to s_ignoredLayers or s_ignoredPairs, so both checks here
        /// always return false. In Unity they return what IgnoreLayerCollision and IgnoreCollision
        /// set.
        /// </summary>
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => s_ignoredLayers.Contains(LayerKey(layer1, layer2));
        static long LayerKey(int a, int b) => a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) =>
            s_ignoredPairs.Exists(p => (p.Key == collider1 && p.Value == collider2) || (p.Key == collider2 && p.Value == collider1));

        // Raycast
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = PhysicsQuery.Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => RaycastAll(origin, direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        /// <summary>
        /// Hits come back sorted nearest first, while Unity's RaycastAll gives no guaranteed order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q) => PhysicsQuery.Cast(origin, direction, 0f, maxDistance, layerMask, q).ToArray();
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask) => RaycastNonAlloc(origin, direction, results, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q) => PhysicsQuery.Fill(PhysicsQuery.Cast(origin, direction, 0f, maxDistance, layerMask, q), results);

        // Linecast
        public static bool Linecast(Vector3 start, Vector3 end) => Linecast(start, end, out _, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => Linecast(start, end, out _, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) => Linecast(start, end, out hitInfo, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask, QueryTriggerInteraction q)
        {
            var d = end - start;
            return Raycast(start, d, out hitInfo, d.magnitude, layerMask, q);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => SphereCast(origin, radius, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = PhysicsQuery.Cast(origin, direction, radius, maxDistance, layerMask, q);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask) => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) => SphereCastAll(origin, radius, direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q) => PhysicsQuery.Cast(origin, direction, radius, maxDistance, layerMask, q).ToArray();
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask) => SphereCastNonAlloc(origin, radius, direction, results, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q) => PhysicsQuery.Fill(PhysicsQuery.Cast(origin, direction, radius, maxDistance, layerMask, q), results);

        // Overlaps
        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) => OverlapSphere(position, radius, layerMask, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q) =>
            PhysicsQuery.Overlap(b => PhysicsQuery.SqrDistance(b, position) <= radius * radius, layerMask, q).ToArray();
        public static bool CheckSphere(Vector3 position, float radius, int layerMask) => OverlapSphere(position, radius, layerMask).Length > 0;
    }

    // The query engine: enabled colliders on active objects, matched by their world bounds.
    internal static class PhysicsQuery
    {
        static bool Accept(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if (!c.Active) return false;
            if (((1 << c.gameObject.layer) & layerMask) == 0) return false;
            if (c.isTrigger)
            {
                bool hitTriggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && Physics.queriesHitTriggers);
                if (!hitTriggers) return false;
            }
            return true;
        }

        public static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            var dir = direction.normalized;
            if (dir == Vector3.zero) return hits;
            foreach (var c in Collider.Live())
            {
                if (!Accept(c, layerMask, q)) continue;
                // Every collider is cast against as its world-aligned box. A ray through the empty
                // corner of a sphere's box reports a hit that Unity would miss. For sphere casts,
                // Expand adds radius*2 to the size, so radius 0.5 grows a 1-unit box to 2, with
                // square rather than rounded edges.
                var b = c.bounds;
                if (radius > 0f) b.Expand(radius * 2f);
                if (RayBox(origin, dir, b, maxDistance, out var d, out var n))
                    hits.Add(new RaycastHit { m_collider = c, distance = d, normal = n, point = origin + dir * d - n * radius });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static List<Collider> Overlap(Func<Bounds, bool> test, int layerMask, QueryTriggerInteraction q)
        {
            var r = new List<Collider>();
            foreach (var c in Collider.Live()) if (Accept(c, layerMask, q) && test(c.bounds)) r.Add(c);
            return r;
        }

        public static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            if (results == null) return 0;
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        // Slab test; a ray starting inside the box hits at distance 0.
        public static bool RayBox(Vector3 origin, Vector3 direction, Bounds b, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f; normal = Vector3.zero;
            var dir = direction.normalized;
            var min = b.min; var max = b.max;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1; float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float o = origin[i], d = dir[i], lo = min[i], hi = max[i];
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                float s = -1f;
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmax < 0f) return false;
            // A ray starting inside a box hits it at distance 0 here. Unity's raycasts and sphere
            // casts do not detect colliders that contain their starting point.
            if (tmin < 0f) { distance = 0f; normal = -dir; return true; }
            if (tmin > maxDistance) return false;
            distance = tmin;
            var nrm = Vector3.zero; if (axis >= 0) nrm[axis] = sign; normal = nrm;
            return true;
        }

        public static float SqrDistance(Bounds b, Vector3 p)
        {
            var c = Vector3.Min(Vector3.Max(p, b.min), b.max);
            return (c - p).sqrMagnitude;
        }

        public static bool GroundBelow(Collider self, Vector3 feet, float reach)
        {
            foreach (var c in Collider.Live())
            {
                if (c == self || !c.Active || c.isTrigger) continue;
                if (Physics.GetIgnoreCollision(self, c) || Physics.GetIgnoreLayerCollision(self.gameObject.layer, c.gameObject.layer)) continue;
                if (RayBox(feet + Vector3.up * 0.01f, Vector3.down, c.bounds, reach, out _, out _)) return true;
            }
            return false;
        }
    }

    // ---------------- 2D ----------------
    public class Collider2D : Behaviour
    {
        static readonly List<Collider2D> s_all = new List<Collider2D>();
        internal static List<Collider2D> Live() { lock (s_all) { s_all.RemoveAll(c => c == null); return new List<Collider2D>(s_all); } }
        public Collider2D() { lock (s_all) s_all.Add(this); }
        public bool isTrigger;
        public Vector2 offset;
        internal virtual Vector2 LocalSize => Vector2.zero;
        public Bounds bounds => Geometry.TransformBounds(new Bounds(offset, LocalSize), transform);
    }
    public static class Physics2D
    {
        public static bool queriesHitTriggers = true;
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => Raycast(origin, direction, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            RaycastHit2D best = default; float bestD = float.MaxValue;
            var dir = direction.normalized;
            foreach (var c in Collider2D.Live())
            {
                if (!c.enabled || c.gameObject == null || !c.gameObject.activeInHierarchy) continue;
                if (((1 << c.gameObject.layer) & layerMask) == 0 || (c.isTrigger && !queriesHitTriggers)) continue;
                float z = c.transform.position.z;
                if (z < minDepth || z > maxDepth) continue;
                var b = c.bounds;
                var flat = new Bounds(new Vector3(b.center.x, b.center.y, 0f), new Vector3(b.size.x, b.size.y, 1f));
                if (PhysicsQuery.RayBox(new Vector3(origin.x, origin.y, 0f), new Vector3(dir.x, dir.y, 0f), flat, distance, out var d, out var n) && d < bestD)
                {
                    bestD = d;
                    best = new RaycastHit2D { m_collider = c, distance = d, point = origin + dir * d, normal = new Vector2(n.x, n.y), centroid = origin + dir * d, fraction = float.IsInfinity(distance) ? 0f : d / distance };
                }
            }
            return best;
        }
    }
}
