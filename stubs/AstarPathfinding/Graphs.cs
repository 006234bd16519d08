// Stand-in for the A* Pathfinding Project (Aron Granberg, 3.x/4.0 era): AstarPath, AstarData, NavGraph, RecastGraph,
// GraphNode, NNConstraint, NNInfo, SerializeSettings. There is no navmesh: every point is walkable and GetNearest returns
// the queried point itself; graphs keep their settings and serialize them to bytes and back.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>A point on a graph.</summary>
    public class GraphNode
    {
        internal Vector3 pos;
        public GraphNode() { }
        internal GraphNode(Vector3 p) { pos = p; }
    }

    public class NNConstraint
    {
        public bool constrainWalkability = true;
        public bool walkable = true;
        public bool distanceXZ;
        public bool constrainTags = true;
        public bool constrainDistance = true;

        public static NNConstraint None
        {
            get { return new NNConstraint { constrainWalkability = false, constrainTags = false, constrainDistance = false }; }
        }
    }

    public struct NNInfo
    {
        public GraphNode node;
        public GraphNode constrainedNode;
        public Vector3 clampedPosition;
        public Vector3 constClampedPosition;

        public NNInfo(GraphNode node, Vector3 clamped)
        {
            this.node = node;
            constrainedNode = null;
            clampedPosition = clamped;
            constClampedPosition = Vector3.zero;
        }
    }

    public abstract class NavGraph
    {
        public string name;
        public uint graphIndex;
        public bool drawGizmos = true;

        public NNInfo GetNearest(Vector3 position) { return GetNearest(position, NNConstraint.None); }
        public NNInfo GetNearest(Vector3 position, NNConstraint constraint) { return GetNearest(position, constraint, null); }

        /// <summary>Every point is on the (flat, unbounded) graph: the nearest point is the position itself.</summary>
        public virtual NNInfo GetNearest(Vector3 position, NNConstraint constraint, GraphNode hint)
        {
            return new NNInfo(new GraphNode(position), position);
        }

        internal virtual void Write(BinaryWriter w) { w.Write(name ?? ""); w.Write(drawGizmos); }
        internal virtual void Read(BinaryReader r) { name = r.ReadString(); drawGizmos = r.ReadBoolean(); }
    }

    public class RecastGraph : NavGraph
    {
        public Vector3 forcedBoundsCenter;
        public Vector3 forcedBoundsSize = new Vector3(100, 40, 100);
        public float cellSize = 0.5f;
        public float walkableHeight = 2f;
        public float walkableClimb = 0.5f;
        public float characterRadius = 0.5f;
        public bool useTiles;
        public int editorTileSize = 128;

        /// <summary>Fits the forced bounds around the colliders in the loaded scenes (unchanged if there are none).</summary>
        public void SnapForceBoundsToScene()
        {
            bool any = false;
            Bounds b = new Bounds();
            foreach (Collider c in UnityEngine.Object.FindObjectsOfType<Collider>())
            {
                if (c == null || !c.enabled) continue;
                if (!any) { b = c.bounds; any = true; }
                else b.Encapsulate(c.bounds);
            }
            if (!any) return;
            forcedBoundsCenter = b.center;
            forcedBoundsSize = b.size;
        }

        internal override void Write(BinaryWriter w)
        {
            base.Write(w);
            WriteV(w, forcedBoundsCenter); WriteV(w, forcedBoundsSize);
            w.Write(cellSize); w.Write(walkableHeight); w.Write(walkableClimb); w.Write(characterRadius); w.Write(useTiles); w.Write(editorTileSize);
        }

        internal override void Read(BinaryReader r)
        {
            base.Read(r);
            forcedBoundsCenter = ReadV(r); forcedBoundsSize = ReadV(r);
            cellSize = r.ReadSingle(); walkableHeight = r.ReadSingle(); walkableClimb = r.ReadSingle(); characterRadius = r.ReadSingle(); useTiles = r.ReadBoolean(); editorTileSize = r.ReadInt32();
        }

        static void WriteV(BinaryWriter w, Vector3 v) { w.Write(v.x); w.Write(v.y); w.Write(v.z); }
        static Vector3 ReadV(BinaryReader r) { return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
    }
}

namespace Pathfinding.Serialization
{
    public class SerializeSettings
    {
        public bool nodes = true;
    }
}

namespace Pathfinding
{
    using Pathfinding.Serialization;

    public class AstarData
    {
        public AstarPath active;
        public NavGraph[] graphs = new NavGraph[0];
        public RecastGraph recastGraph;

        const int Magic = 0x41535444; // "ASTD"

        public NavGraph AddGraph(NavGraph graph)
        {
            var list = new List<NavGraph>(graphs ?? new NavGraph[0]);
            graph.graphIndex = (uint)list.Count;
            list.Add(graph);
            graphs = list.ToArray();
            UpdateShortcuts();
            return graph;
        }

        public void UpdateShortcuts()
        {
            recastGraph = null;
            if (graphs == null) return;
            foreach (NavGraph g in graphs) if (recastGraph == null && g is RecastGraph) recastGraph = (RecastGraph)g;
        }

        /// <summary>Writes every graph's type and settings to bytes.</summary>
        public byte[] SerializeGraphs(SerializeSettings settings)
        {
            // The bytes use this stub's own layout: the marker, the nodes flag, the graph count,
            // then each graph's type name and settings. The real project writes a zip archive
            // instead, so bytes from one cannot be read by the other.
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write(Magic);
                // The nodes flag is recorded, but no node data is written, and DeserializeGraphs
                // reads the flag and discards it. The real project includes node data when this is
                // set.
                w.Write(settings != null && settings.nodes);
                NavGraph[] gs = graphs ?? new NavGraph[0];
                w.Write(gs.Length);
                foreach (NavGraph g in gs)
                {
                    w.Write(g == null ? "" : g.GetType().FullName);
                    if (g != null) g.Write(w);
                }
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>Replaces the graphs by the ones stored in bytes made by SerializeGraphs.</summary>
        public void DeserializeGraphs(byte[] bytes)
        {
            if (bytes == null) throw new ArgumentNullException("bytes");
            using (var r = new BinaryReader(new MemoryStream(bytes)))
            {
                if (bytes.Length < 4 || r.ReadInt32() != Magic) throw new ArgumentException("Invalid data: not serialized graphs");
                r.ReadBoolean();
                int n = r.ReadInt32();
                var list = new NavGraph[n];
                for (int i = 0; i < n; i++)
                {
                    string typeName = r.ReadString();
                    if (typeName.Length == 0) continue;
                    Type t = typeof(NavGraph).Assembly.GetType(typeName);
                    if (t == null) throw new ArgumentException("Unknown graph type " + typeName);
                    var g = (NavGraph)Activator.CreateInstance(t);
                    g.Read(r);
                    g.graphIndex = (uint)i;
                    list[i] = g;
                }
                graphs = list;
            }
            UpdateShortcuts();
        }
    }
}

/// <summary>The pathfinding core. One per scene; made on first use when the scene holds none.</summary>
public class AstarPath : MonoBehaviour
{
    static AstarPath activeInstance;

    public Pathfinding.AstarData astarData;
    public bool isScanning { get; private set; }
    public float lastScanTime { get; private set; }
    public int scanCount { get; private set; }

    /// <summary>The active pathfinder. The stand-in makes one (with a recast graph) when none exists.</summary>
    public static AstarPath active
    {
        get
        {
            if (activeInstance == null)
            {
                activeInstance = FindObjectOfType<AstarPath>();
                if (activeInstance == null)
                {
                    var go = new GameObject("A*");
                    activeInstance = go.AddComponent<AstarPath>();
                }
                activeInstance.EnsureData();
            }
            return activeInstance;
        }
        set { activeInstance = value; }
    }

    public Pathfinding.NavGraph[] graphs { get { EnsureData(); return astarData.graphs; } }

    void EnsureData()
    {
        if (astarData != null) return;
        astarData = new Pathfinding.AstarData();
        astarData.active = this;
        astarData.AddGraph(new Pathfinding.RecastGraph());
    }

    protected virtual void Awake()
    {
        if (activeInstance == null || activeInstance == this) activeInstance = this;
        EnsureData();
    }

    protected virtual void OnDestroy()
    {
        if (activeInstance == this) activeInstance = null;
    }

    /// <summary>Rescans all graphs, raising the graph modifier scan events.</summary>
    public void Scan()
    {
        EnsureData();
        isScanning = true;
        Pathfinding.GraphModifier.TriggerEvent(Pathfinding.GraphModifier.EventType.PreScan);
        isScanning = false;
        // No graph is actually scanned, so lastScanTime is always 0 here, whereas the real
        // AstarPath records how long the scan took. isScanning is true only while PreScan handlers
        // run.
        lastScanTime = 0f;
        scanCount++;
        Pathfinding.GraphModifier.TriggerEvent(Pathfinding.GraphModifier.EventType.PostScan);
        Pathfinding.GraphModifier.TriggerEvent(Pathfinding.GraphModifier.EventType.LatePostScan);
    }

    /// <summary>Graph updates are applied at once, so there is nothing queued to flush.</summary>
    public void FlushGraphUpdates() { }
}
