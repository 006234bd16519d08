// Stand-in for the Unity engine physics modules (3D and 2D): Physics queries against the enabled colliders' bounds, colliders, Rigidbody, CharacterController, hits and collisions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4, CollidedSides = 1, CollidedAbove = 2, CollidedBelow = 4 }
    [Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

    public struct RaycastHit
    {
        internal Collider m_collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector3 barycentricCoordinate { get; set; }
        public int triangleIndex => -1;
        public Vector2 textureCoord => Vector2.zero;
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
        public Transform transform => m_collider != null ? m_collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.m_collider != null;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider thisCollider { get; set; }
        public Collider otherCollider { get; set; }
        public float separation { get; set; }
    }

    public class Collision
    {
        public Collider collider { get; set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Vector3 relativeVelocity { get; set; }
        public Vector3 impulse { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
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
        public float contactOffset = 0.01f;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // World bounds: each shape gives its own local box.
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds bounds => Geometry.TransformBounds(LocalBounds, transform);

        public Vector3 ClosestPoint(Vector3 position)
        {
            var b = bounds;
            return Vector3.Min(Vector3.Max(position, b.min), b.max);
        }
        public Vector3 ClosestPointOnBounds(Vector3 position) => ClosestPoint(position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!PhysicsQuery.RayBox(ray.origin, ray.direction, bounds, maxDistance, out var d, out var n)) return false;
            hitInfo = new RaycastHit { m_collider = this, distance = d, point = ray.origin + ray.direction.normalized * d, normal = n };
            return true;
        }
        internal bool Active => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public Vector3 extents { get => size * 0.5f; set => size = value * 2f; }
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
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : base.LocalBounds;
    }
    public class TerrainCollider : Collider
    {
        public TerrainData terrainData;
        internal override Bounds LocalBounds => terrainData != null ? new Bounds(terrainData.size * 0.5f, terrainData.size) : base.LocalBounds;
    }

    // ---------------- Rigidbody ----------------
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        public bool freezeRotation { get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; }
        public RigidbodyConstraints constraints;
        public float maxAngularVelocity = 7f;
        public Vector3 centerOfMass;
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        bool m_sleeping;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        // Forces change the velocity at once, as over one fixed step.
        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            m_sleeping = false;
            float m = mass > 0f ? mass : 1f, dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: velocity += force * (dt / m); break;
                case ForceMode.Acceleration: velocity += force * dt; break;
                case ForceMode.Impulse: velocity += force / m; break;
                default: velocity += force; break;
            }
        }
        public void AddForce(float x, float y, float z) => AddForce(new Vector3(x, y, z));
        public void AddRelativeForce(Vector3 force) => AddForce(transform.TransformDirection(force));
        public void AddRelativeForce(Vector3 force, ForceMode mode) => AddForce(transform.TransformDirection(force), mode);
        public void AddTorque(Vector3 torque) => AddTorque(torque, ForceMode.Force);
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematic) return;
            float m = mass > 0f ? mass : 1f, dt = Time.fixedDeltaTime;
            angularVelocity += mode == ForceMode.Impulse ? torque / m : mode == ForceMode.VelocityChange ? torque : mode == ForceMode.Acceleration ? torque * dt : torque * (dt / m);
        }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) => AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f, ForceMode.Force);
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier) => AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            var d = transform.position - (explosionPosition + Vector3.down * upwardsModifier);
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float k = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce(d.normalized * explosionForce * k, mode);
        }
        public void Sleep() { m_sleeping = true; velocity = Vector3.zero; angularVelocity = Vector3.zero; }
        public void WakeUp() => m_sleeping = false;
        public bool IsSleeping() => m_sleeping;
    }

    // ---------------- CharacterController ----------------
    public class CharacterController : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        public Vector3 center;
        public float slopeLimit = 45f;
        public float stepOffset = 0.3f;
        public float skinWidth = 0.08f;
        public float minMoveDistance = 0.001f;
        public bool detectCollisions = true;
        public bool enableOverlapRecovery = true;
        public Vector3 velocity { get; private set; }
        public bool isGrounded { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        float m_lastMoveTime = -1f;

        internal override Bounds LocalBounds => new Bounds(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));

        // Moves the transform; the controller is grounded when a downward cast from its feet finds another collider within the skin width.
        public CollisionFlags Move(Vector3 motion)
        {
            var before = transform.position;
            if (motion.magnitude >= minMoveDistance) transform.position = before + motion;
            float dt = Time.deltaTime;
            velocity = dt > 0f ? (transform.position - before) / dt : Vector3.zero;
            var feet = transform.TransformPoint(center) + Vector3.down * (Mathf.Max(height, radius * 2f) * 0.5f);
            isGrounded = PhysicsQuery.GroundBelow(this, feet, skinWidth + Mathf.Max(0f, -motion.y) + 0.01f);
            collisionFlags = isGrounded ? CollisionFlags.Below : CollisionFlags.None;
            m_lastMoveTime = Time.time;
            return collisionFlags;
        }
        // Speed in units per second along the ground; gravity is applied while not grounded.
        public bool SimpleMove(Vector3 speed)
        {
            var m = new Vector3(speed.x, 0f, speed.z) * Time.deltaTime;
            if (!isGrounded) m += Physics.gravity * Time.deltaTime * Time.deltaTime;
            Move(m);
            return isGrounded;
        }
    }

    // ---------------- Physics queries ----------------
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;
        public static bool queriesHitBackfaces;
        public static bool autoSimulation = true;
        public static bool autoSyncTransforms = true;
        public static float bounceThreshold = 2f;
        public static float defaultContactOffset = 0.01f;
        public static int defaultSolverIterations = 6;
        public static float sleepThreshold = 0.005f;

        static readonly HashSet<long> s_ignoredLayers = new HashSet<long>();
        static readonly List<KeyValuePair<Collider, Collider>> s_ignoredPairs = new List<KeyValuePair<Collider, Collider>>();

        public static void IgnoreLayerCollision(int layer1, int layer2) => IgnoreLayerCollision(layer1, layer2, true);
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            long k = LayerKey(layer1, layer2);
            if (ignore) s_ignoredLayers.Add(k); else s_ignoredLayers.Remove(k);
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => s_ignoredLayers.Contains(LayerKey(layer1, layer2));
        static long LayerKey(int a, int b) => a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
        public static void IgnoreCollision(Collider collider1, Collider collider2) => IgnoreCollision(collider1, collider2, true);
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            s_ignoredPairs.RemoveAll(p => (p.Key == collider1 && p.Value == collider2) || (p.Key == collider2 && p.Value == collider1));
            if (ignore) s_ignoredPairs.Add(new KeyValuePair<Collider, Collider>(collider1, collider2));
        }
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) =>
            s_ignoredPairs.Exists(p => (p.Key == collider1 && p.Value == collider2) || (p.Key == collider2 && p.Value == collider1));
        public static void SyncTransforms() { }
        public static void Simulate(float step) { }

        // Raycast
        public static bool Raycast(Vector3 origin, Vector3 direction) => Raycast(origin, direction, out _, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => Raycast(origin, direction, out _, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q) => Raycast(origin, direction, out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = PhysicsQuery.Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static bool Raycast(Ray ray) => Raycast(ray.origin, ray.direction);
        public static bool Raycast(Ray ray, float maxDistance) => Raycast(ray.origin, ray.direction, maxDistance);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) => RaycastAll(origin, direction, float.PositiveInfinity, DefaultRaycastLayers);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) => RaycastAll(origin, direction, maxDistance, DefaultRaycastLayers);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => RaycastAll(origin, direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q) => PhysicsQuery.Cast(origin, direction, 0f, maxDistance, layerMask, q).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray) => RaycastAll(ray.origin, ray.direction);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray.origin, ray.direction, maxDistance);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results) => RaycastNonAlloc(origin, direction, results, float.PositiveInfinity, DefaultRaycastLayers);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance) => RaycastNonAlloc(origin, direction, results, maxDistance, DefaultRaycastLayers);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask) => RaycastNonAlloc(origin, direction, results, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q) => PhysicsQuery.Fill(PhysicsQuery.Cast(origin, direction, 0f, maxDistance, layerMask, q), results);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask) => RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask);

        // Linecast
        public static bool Linecast(Vector3 start, Vector3 end) => Linecast(start, end, out _, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => Linecast(start, end, out _, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction q) => Linecast(start, end, out _, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) => Linecast(start, end, out hitInfo, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask) => Linecast(start, end, out hitInfo, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask, QueryTriggerInteraction q)
        {
            var d = end - start;
            return Raycast(start, d, out hitInfo, d.magnitude, layerMask, q);
        }

        // SphereCast: the ray is tested against the bounds grown by the radius.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo) => SphereCast(origin, radius, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => SphereCast(origin, radius, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => SphereCast(origin, radius, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = PhysicsQuery.Cast(origin, direction, radius, maxDistance, layerMask, q);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static bool SphereCast(Ray ray, float radius) => SphereCast(ray.origin, radius, ray.direction, out _);
        public static bool SphereCast(Ray ray, float radius, float maxDistance) => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance);
        public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask) => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask);
        public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q) => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask, q);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo) => SphereCast(ray.origin, radius, ray.direction, out hitInfo);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance) => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask) => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction) => SphereCastAll(origin, radius, direction, float.PositiveInfinity, DefaultRaycastLayers);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance) => SphereCastAll(origin, radius, direction, maxDistance, DefaultRaycastLayers);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) => SphereCastAll(origin, radius, direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q) => PhysicsQuery.Cast(origin, direction, radius, maxDistance, layerMask, q).ToArray();
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask) => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results) => SphereCastNonAlloc(origin, radius, direction, results, float.PositiveInfinity, DefaultRaycastLayers);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance) => SphereCastNonAlloc(origin, radius, direction, results, maxDistance, DefaultRaycastLayers);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask) => SphereCastNonAlloc(origin, radius, direction, results, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q) => PhysicsQuery.Fill(PhysicsQuery.Cast(origin, direction, radius, maxDistance, layerMask, q), results);
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance, int layerMask) => SphereCastNonAlloc(ray.origin, radius, ray.direction, results, maxDistance, layerMask);

        // Overlaps
        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) => OverlapSphere(position, radius, layerMask, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q) =>
            PhysicsQuery.Overlap(b => PhysicsQuery.SqrDistance(b, position) <= radius * radius, layerMask, q).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results) => OverlapSphereNonAlloc(position, radius, results, AllLayers);
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask) => OverlapSphereNonAlloc(position, radius, results, layerMask, QueryTriggerInteraction.UseGlobal);
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction q)
        {
            var l = OverlapSphere(position, radius, layerMask, q);
            int n = Math.Min(l.Length, results.Length); Array.Copy(l, results, n); return n;
        }
        public static bool CheckSphere(Vector3 position, float radius) => OverlapSphere(position, radius).Length > 0;
        public static bool CheckSphere(Vector3 position, float radius, int layerMask) => OverlapSphere(position, radius, layerMask).Length > 0;
        public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q) => OverlapSphere(position, radius, layerMask, q).Length > 0;
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) => OverlapBox(center, halfExtents, Quaternion.identity, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation) => OverlapBox(center, halfExtents, orientation, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask) => OverlapBox(center, halfExtents, orientation, layerMask, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction q)
        {
            // The oriented box is tested by its axis-aligned hull.
            var corners = new Vector3[8]; int k = 0;
            for (int i = -1; i <= 1; i += 2) for (int j = -1; j <= 1; j += 2) for (int l = -1; l <= 1; l += 2)
                corners[k++] = center + orientation * new Vector3(halfExtents.x * i, halfExtents.y * j, halfExtents.z * l);
            var box = Geometry.Encapsulating(corners);
            return PhysicsQuery.Overlap(b => b.Intersects(box), layerMask, q).ToArray();
        }
        public static bool CheckBox(Vector3 center, Vector3 halfExtents) => OverlapBox(center, halfExtents).Length > 0;
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask) => OverlapBox(center, halfExtents, orientation, layerMask).Length > 0;
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius) => CheckCapsule(start, end, radius, AllLayers);
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask) =>
            PhysicsQuery.Overlap(b => PhysicsQuery.SegmentBoxDistance(start, end, b) <= radius, layerMask, QueryTriggerInteraction.UseGlobal).Count > 0;
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius) => OverlapCapsule(point0, point1, radius, AllLayers);
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask) =>
            PhysicsQuery.Overlap(b => PhysicsQuery.SegmentBoxDistance(point0, point1, b) <= radius, layerMask, QueryTriggerInteraction.UseGlobal).ToArray();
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
        public static float SegmentBoxDistance(Vector3 a, Vector3 b, Bounds box)
        {
            float best = float.MaxValue;
            for (int i = 0; i <= 16; i++) best = Math.Min(best, SqrDistance(box, Vector3.Lerp(a, b, i / 16f)));
            return Mathf.Sqrt(best);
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
        public bool OverlapPoint(Vector2 point) { var b = bounds; return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y; }
    }
    public class BoxCollider2D : Collider2D { public Vector2 size = Vector2.one; internal override Vector2 LocalSize => size; }
    public class CircleCollider2D : Collider2D { public float radius = 0.5f; internal override Vector2 LocalSize => Vector2.one * radius * 2f; }
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers = true;
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => Raycast(origin, direction, distance, DefaultRaycastLayers);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => Raycast(origin, direction, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth) => Raycast(origin, direction, distance, layerMask, minDepth, float.PositiveInfinity);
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
        public static Collider2D OverlapPoint(Vector2 point) => OverlapPoint(point, DefaultRaycastLayers);
        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            foreach (var c in Collider2D.Live())
                if (c.enabled && c.gameObject.activeInHierarchy && ((1 << c.gameObject.layer) & layerMask) != 0 && c.OverlapPoint(point)) return c;
            return null;
        }
    }
}
