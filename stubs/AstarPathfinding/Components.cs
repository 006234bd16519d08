// Stand-in for the A* Pathfinding Project (Aron Granberg, 3.x/4.0 era): Seeker, RichAI, GraphModifier, NavmeshCut,
// TileHandlerHelper and Pathfinding.RVO.RVOController. A requested path is calculated on the Seeker's next Update
// (its callbacks run then); RichAI moves its transform along the current path at maxSpeed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public class Seeker : MonoBehaviour
    {
        /// <summary>Called for every path this seeker completes (after the path's own callback).</summary>
        public OnPathDelegate pathCallback;

        Path path;          // the current (latest requested) path
        Path pending;       // requested, not yet calculated
        OnPathDelegate tmpPathCallback;

        public Path GetCurrentPath() { return path; }

        /// <summary>True when the latest requested path has been calculated (or there is none).</summary>
        public bool IsDone() { return pending == null; }

        public Path StartPath(Vector3 start, Vector3 end) { return StartPath(start, end, null); }
        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback) { return StartPath(ABPath.Construct(start, end), callback); }

        /// <summary>
        /// graphMask is ignored in this stub; in the library it limits which graphs the path may
        /// search.
        /// </summary>
        public Path StartPath(Path p, OnPathDelegate callback = null, int graphMask = -1)
        {
            if (p == null) throw new ArgumentNullException("p");
            if (pending != null && pending != p) pending.Error();
            tmpPathCallback = callback;
            path = p;
            pending = p;
            return p;
        }

        public void CancelCurrentPathRequest(bool pool = true)
        {
            if (pending != null) { pending.Error(); pending = null; }
        }

        /// <summary>
        /// Paths are calculated on this seeker's own next Update or LateUpdate, while in the
        /// library AstarPath calculates them, possibly on other threads or over several frames.
        /// </summary>
        protected virtual void Update() { CompletePending(); }
        protected virtual void LateUpdate() { CompletePending(); }

        void CompletePending()
        {
            Path p = pending;
            if (p == null) return;
            pending = null;
            OnPathDelegate cb = tmpPathCallback;
            tmpPathCallback = null;
            bool aborted = p.error;
            p.Calculate();
            if (aborted) return; // cancelled or superseded: the callbacks are not called
            if (p.callback != null) p.callback(p);
            if (cb != null) cb(p);
            if (pathCallback != null) pathCallback(p);
        }

        protected virtual void OnDisable() { CancelCurrentPathRequest(); }
    }

    [RequireComponent(typeof(Seeker))]
    public class RichAI : MonoBehaviour
    {
        public Transform target;
        public bool repeatedlySearchPaths;
        public float repathRate = 0.5f;
        public float maxSpeed = 1f;
        public float slowdownTime = 0.5f;
        public float rotationSpeed = 360f;
        public float endReachedDistance = 0.01f;

        protected Seeker seeker;
        protected Transform tr;
        protected Vector3 velocity;
        protected bool waitingForPathCalc;
        protected bool canSearchPath = true;
        protected float lastRepath = -9999f;
        protected bool startHasRun;

        Path currentPath;
        int waypoint;
        bool targetReachedCalled;

        /// <summary>True when the agent is on its path's last stretch, within its slowdown distance of the end.</summary>
        public bool ApproachingPathEndpoint
        {
            get { return currentPath != null && RemainingDistance() <= Mathf.Max(endReachedDistance, maxSpeed * slowdownTime); }
        }

        /// <summary>Distance to the next point of the path; infinity when there is no path.</summary>
        public float DistanceToNextWaypoint
        {
            get
            {
                if (currentPath == null || waypoint >= currentPath.vectorPath.Count) return float.PositiveInfinity;
                return Vector3.Distance(Pos, currentPath.vectorPath[waypoint]);
            }
        }

        Vector3 Pos { get { return (tr != null ? tr : transform).position; } }

        float RemainingDistance()
        {
            List<Vector3> vp = currentPath.vectorPath;
            if (vp.Count == 0) return 0f;
            float d = 0f;
            Vector3 p = Pos;
            for (int i = Mathf.Max(waypoint, 1); i < vp.Count; i++) { d += Vector3.Distance(p, vp[i]); p = vp[i]; }
            return d;
        }

        protected virtual void Awake()
        {
            seeker = GetComponent<Seeker>();
            if (seeker == null) seeker = gameObject.AddComponent<Seeker>();
            tr = transform;
        }

        protected virtual void Start()
        {
            startHasRun = true;
            OnEnable();
        }

        protected virtual void OnEnable()
        {
            lastRepath = -9999f;
            waitingForPathCalc = false;
            canSearchPath = true;
            if (!startHasRun) return;
            if (seeker == null) Awake();
            seeker.pathCallback -= OnPathComplete;
            seeker.pathCallback += OnPathComplete;
        }

        public virtual void OnDisable()
        {
            if (seeker != null)
            {
                if (!seeker.IsDone()) seeker.GetCurrentPath().Error();
                seeker.pathCallback -= OnPathComplete;
            }
            if (currentPath != null) currentPath.Release(this, true);
            currentPath = null;
            waitingForPathCalc = false;
        }

        /// <summary>Requests a path from the current position to the target.</summary>
        public virtual void UpdatePath()
        {
            canSearchPath = true;
            waitingForPathCalc = false;
            Path p = seeker.GetCurrentPath();
            if (p != null && !seeker.IsDone())
            {
                p.Error();
                p.Claim(this);
                p.Release(this);
            }
            waitingForPathCalc = true;
            lastRepath = Time.time;
            seeker.StartPath(tr.position, target.position);
        }

        protected virtual void OnPathComplete(Path p)
        {
            waitingForPathCalc = false;
            p.Claim(this);
            if (p.error) { p.Release(this); return; }
            if (currentPath != null) currentPath.Release(this, true);
            currentPath = p;
            waypoint = 1;
            targetReachedCalled = false;
        }

        protected virtual void OnTargetReached() { }

        protected virtual void Update()
        {
            if (tr == null) Awake();
            float dt = Time.deltaTime;

            if (repeatedlySearchPaths && canSearchPath && !waitingForPathCalc && target != null && Time.time - lastRepath >= repathRate)
                UpdatePath();

            if (currentPath == null || dt <= 0f) return;

            List<Vector3> vp = currentPath.vectorPath;
            Vector3 pos = tr.position;
            // The agent moves at exactly maxSpeed along the path points, with no acceleration,
            // gravity or collision, while the library's RichAI accelerates and slows down near the
            // end of its path.
            float step = maxSpeed * dt;
            Vector3 start = pos;
            while (step > 0f && waypoint < vp.Count)
            {
                Vector3 next = vp[waypoint];
                float d = Vector3.Distance(pos, next);
                if (d <= step) { pos = next; step -= d; waypoint++; }
                else { pos = Vector3.MoveTowards(pos, next, step); step = 0f; }
            }
            Vector3 moved = pos - start;
            velocity = moved / dt;
            tr.position = pos;

            Vector3 flat = new Vector3(moved.x, 0f, moved.z);
            if (flat.sqrMagnitude > 1e-8f && rotationSpeed > 0f)
                tr.rotation = Quaternion.RotateTowards(tr.rotation, Quaternion.LookRotation(flat), rotationSpeed * dt);

            if (!targetReachedCalled && RemainingDistance() <= endReachedDistance)
            {
                targetReachedCalled = true;
                velocity = Vector3.zero;
                OnTargetReached();
            }
        }
    }

    /// <summary>Base for components that react to graph events (scans, cache loads, graph updates).</summary>
    public abstract class GraphModifier : MonoBehaviour
    {
        public enum EventType
        {
            PostScan = 1 << 0,
            PreScan = 1 << 1,
            LatePostScan = 1 << 2,
            PreUpdate = 1 << 3,
            PostUpdate = 1 << 4,
            PostCacheLoad = 1 << 5,
        }

        static readonly List<GraphModifier> active = new List<GraphModifier>();

        protected virtual void OnEnable() { if (!active.Contains(this)) active.Add(this); }
        protected virtual void OnDisable() { active.Remove(this); }

        /// <summary>Calls the matching handler on every enabled GraphModifier.</summary>
        public static void TriggerEvent(EventType type)
        {
            foreach (GraphModifier m in active.ToArray())
            {
                if (m == null) continue;
                switch (type)
                {
                    case EventType.PostScan: m.OnPostScan(); break;
                    case EventType.PreScan: m.OnPreScan(); break;
                    case EventType.LatePostScan: m.OnLatePostScan(); break;
                    case EventType.PreUpdate: m.OnGraphsPreUpdate(); break;
                    case EventType.PostUpdate: m.OnGraphsPostUpdate(); break;
                    case EventType.PostCacheLoad: m.OnPostCacheLoad(); break;
                }
            }
        }

        public virtual void OnPostScan() { }
        public virtual void OnPreScan() { }
        public virtual void OnLatePostScan() { }
        public virtual void OnPostCacheLoad() { }
        public virtual void OnGraphsPreUpdate() { }
        public virtual void OnGraphsPostUpdate() { }
    }

    /// <summary>Cuts a hole in a navmesh. Its cuts are applied by the TileHandlerHelper.</summary>
    public class NavmeshCut : MonoBehaviour
    {
    }

    /// <summary>Applies NavmeshCuts to tiled recast graphs. One per scene; made on first use when the scene holds none.</summary>
    public class TileHandlerHelper : MonoBehaviour
    {
        static TileHandlerHelper currentInstance;

        /// <summary>The cuts found by the last Init/ForceProcessCuts (enabled ones only).</summary>
        public int processedCutCount { get; private set; }

        public static TileHandlerHelper current
        {
            get
            {
                if (currentInstance == null)
                {
                    currentInstance = FindObjectOfType<TileHandlerHelper>();
                    if (currentInstance == null) currentInstance = AstarPath.active.gameObject.AddComponent<TileHandlerHelper>();
                }
                return currentInstance;
            }
        }

        protected virtual void Awake() { if (currentInstance == null) currentInstance = this; }
        protected virtual void OnDestroy() { if (currentInstance == this) currentInstance = null; }

        public void Init() { ForceProcessCuts(); }

        public void ForceProcessCuts()
        {
            // This stub only counts the enabled cuts and changes no graph, while the library's
            // helper rebuilds the navmesh tiles that the cuts touch.
            int n = 0;
            foreach (NavmeshCut c in FindObjectsOfType<NavmeshCut>()) if (c != null && c.enabled) n++;
            processedCutCount = n;
        }
    }
}

namespace Pathfinding.RVO
{
    /// <summary>Local avoidance agent. Keeps its shape; Teleport moves the object at once.</summary>
    public class RVOController : MonoBehaviour
    {
        public float radius = 0.5f;
        public float height = 2f;
        public Vector3 center;

        /// <summary>
        /// This stub only sets the transform and runs no avoidance, while the library's controller
        /// also moves its agent in the avoidance simulation.
        /// </summary>
        public void Teleport(Vector3 pos)
        {
            transform.position = pos;
        }
    }
}
