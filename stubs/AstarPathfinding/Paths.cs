// Stand-in for the A* Pathfinding Project (Aron Granberg, 3.x/4.0 era): Path, ABPath, RandomPath, FleePath, OnPathDelegate.
// A path is the straight line from its start to its end point; RandomPath/FleePath pick an end point at the searched distance.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public enum PathCompleteState { NotCalculated = 0, Error = 1, Complete = 2, Partial = 3 }

    public abstract class Path
    {
        /// <summary>A* cost units per world unit (searchLength/spread are in these units).</summary>
        public const float CostPerWorldUnit = 1000f;

        public OnPathDelegate callback;
        public List<Vector3> vectorPath = new List<Vector3>();
        public List<GraphNode> path = new List<GraphNode>();

        readonly List<object> claimed = new List<object>();
        PathCompleteState completeState = PathCompleteState.NotCalculated;

        public bool error { get { return completeState == PathCompleteState.Error; } }

        /// <summary>Aborts the path: it is marked as failed.</summary>
        public void Error() { completeState = PathCompleteState.Error; }

        public void Claim(object o)
        {
            if (o == null) throw new ArgumentNullException("o");
            if (claimed.Contains(o)) throw new ArgumentException("You have already claimed the path with that object (" + o + "). Are you claiming the path with the same object twice?");
            claimed.Add(o);
        }

        public void Release(object o, bool silent = false)
        {
            if (o == null) throw new ArgumentNullException("o");
            if (!claimed.Remove(o) && !silent)
                throw new ArgumentException("You are releasing a path which is not claimed at all (most likely it has been pooled already). Are you releasing the path with the same object (" + o + ") twice?");
        }

        /// <summary>Computes the path (called by the Seeker). Does nothing to a path that already failed.</summary>
        internal void Calculate()
        {
            if (completeState == PathCompleteState.Error) return;
            vectorPath.Clear();
            path.Clear();
            CalculateStep();
            if (completeState == PathCompleteState.NotCalculated) completeState = PathCompleteState.Complete;
        }

        protected abstract void CalculateStep();
    }

    public class ABPath : Path
    {
        public Vector3 startPoint;
        public Vector3 endPoint;
        public Vector3 originalStartPoint;
        public Vector3 originalEndPoint;
        public GraphNode startNode;
        public GraphNode endNode;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            var p = new ABPath();
            p.Setup(start, end, callback);
            return p;
        }

        protected void Setup(Vector3 start, Vector3 end, OnPathDelegate callbackDelegate)
        {
            callback = callbackDelegate;
            originalStartPoint = startPoint = start;
            originalEndPoint = endPoint = end;
        }

        protected override void CalculateStep()
        {
            FinishLine(startPoint, endPoint);
        }

        protected void FinishLine(Vector3 start, Vector3 end)
        {
            startPoint = start;
            endPoint = end;
            startNode = new GraphNode(start);
            endNode = new GraphNode(end);
            vectorPath.Add(start);
            vectorPath.Add(end);
            path.Add(startNode);
            path.Add(endNode);
        }
    }

    /// <summary>A path to a point at a distance of searchLength..searchLength+spread cost units, leaning towards aim by aimStrength.</summary>
    public class RandomPath : ABPath
    {
        public int searchLength;
        public int spread = 5000;
        public float aimStrength;
        public Vector3 aim;

        public static RandomPath Construct(Vector3 start, int length, OnPathDelegate callback = null)
        {
            var p = new RandomPath();
            p.Setup(start, Vector3.zero, callback); // the end point stays zero until the path is calculated
            p.searchLength = length;
            return p;
        }

        /// <summary>The preferred direction (XZ), or zero for none.</summary>
        protected virtual Vector3 PreferredDirection()
        {
            Vector3 d = aim - originalStartPoint;
            d.y = 0f;
            return aimStrength > 0f && d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.zero;
        }

        protected override void CalculateStep()
        {
            float dist = (searchLength + (spread > 0 ? UnityEngine.Random.Range(0, spread + 1) : 0)) / CostPerWorldUnit;
            float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            Vector3 dir = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
            Vector3 pref = PreferredDirection();
            if (pref != Vector3.zero)
            {
                float t = Mathf.Clamp01(aimStrength);
                dir = (dir * (1f - t) + pref * t);
                if (dir.sqrMagnitude < 1e-8f) dir = pref;
                dir.Normalize();
            }
            FinishLine(originalStartPoint, originalStartPoint + dir * dist);
        }
    }

    /// <summary>A random path that runs away from a point (aim is the mirrored avoid point).</summary>
    public class FleePath : RandomPath
    {
        public Vector3 avoid;

        public static FleePath Construct(Vector3 start, Vector3 avoid, int searchLength, OnPathDelegate callback = null)
        {
            var p = new FleePath();
            p.Setup(start, Vector3.zero, callback);
            p.searchLength = searchLength;
            p.avoid = avoid;
            p.aim = start + (start - avoid);
            p.aimStrength = 1f;
            return p;
        }
    }
}
