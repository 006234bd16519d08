// Stand-in for UnityEngine.Transform and RectTransform (Unity engine core): hierarchy, local/world pose composed through parents, UI rect layout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = new Vector3(0f, 0f, 0f);
        internal Quaternion m_LocalRotation = new Quaternion(0f, 0f, 0f, 1f);
        internal Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);

        protected internal Transform() { }

        internal void CopyFromTransform(Transform o)
        {
            m_Parent = o.m_Parent;
            if (m_Parent != null) { int i = m_Parent.m_Children.IndexOf(o); if (i >= 0) m_Parent.m_Children[i] = this; }
            m_Children.AddRange(o.m_Children);
            foreach (var c in m_Children) c.m_Parent = this;
            o.m_Children.Clear();
            m_LocalPosition = o.m_LocalPosition; m_LocalRotation = o.m_LocalRotation; m_LocalScale = o.m_LocalScale;
        }

        internal IEnumerable<Transform> SelfAndDescendants(Func<Transform, bool> filter = null)
        {
            if (filter != null && !filter(this)) yield break;
            yield return this;
            foreach (var c in m_Children.ToArray())
                foreach (var d in c.SelfAndDescendants(filter)) yield return d;
        }

        public bool hasChanged { get; set; } = true;
        void Changed() { foreach (var t in SelfAndDescendants()) t.hasChanged = true; }

        // ---------------- local pose ----------------
        public Vector3 localPosition { get => GetLocalPosition(); set { SetLocalPosition(value); Changed(); } }
        internal virtual Vector3 GetLocalPosition() => m_LocalPosition;
        internal virtual void SetLocalPosition(Vector3 v) => m_LocalPosition = v;
        public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = value.normalized; Changed(); } }
        public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; Changed(); } }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set { m_LocalRotation = Quaternion.Euler(value); Changed(); } }

        // ---------------- world pose ----------------
        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale
        {
            get
            {
                // Scales are multiplied axis by axis and parent rotation is ignored. Under a
                // rotated, non-uniformly scaled parent this can differ from Unity, which derives
                // lossyScale from the world matrix.
                if (m_Parent == null) return m_LocalScale;
                Vector3 p = m_Parent.lossyScale;
                return new Vector3(p.x * m_LocalScale.x, p.y * m_LocalScale.y, p.z * m_LocalScale.z);
            }
        }
        internal void SetWorldScaleApprox(Vector3 world)
        {
            Vector3 p = m_Parent == null ? new Vector3(1f, 1f, 1f) : m_Parent.lossyScale;
            m_LocalScale = new Vector3(Div(world.x, p.x), Div(world.y, p.y), Div(world.z, p.z));
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 right { get => rotation * new Vector3(1f, 0f, 0f); set => rotation = Quaternion.FromToRotation(new Vector3(1f, 0f, 0f), value); }
        public Vector3 up { get => rotation * new Vector3(0f, 1f, 0f); set => rotation = Quaternion.FromToRotation(new Vector3(0f, 1f, 0f), value); }
        public Vector3 forward { get => rotation * new Vector3(0f, 0f, 1f); set => rotation = Quaternion.LookRotation(value); }

        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static Vector3 InvMul(Vector3 a, Vector3 s) => new Vector3(Div(a.x, s.x), Div(a.y, s.y), Div(a.z, s.z));

        public Vector3 TransformPoint(Vector3 p)
        {
            for (Transform t = this; t != null; t = t.m_Parent) p = t.m_LocalRotation * Mul(t.m_LocalScale, p) + t.localPosition;
            return p;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
            return InvMul(Quaternion.Inverse(m_LocalRotation) * (p - localPosition), m_LocalScale);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformVector(Vector3 v)
        {
            for (Transform t = this; t != null; t = t.m_Parent) v = t.m_LocalRotation * Mul(t.m_LocalScale, v);
            return v;
        }
        public Vector3 InverseTransformVector(Vector3 v)
        {
            if (m_Parent != null) v = m_Parent.InverseTransformVector(v);
            return InvMul(Quaternion.Inverse(m_LocalRotation) * v, m_LocalScale);
        }

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : TransformDirection(translation);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void LookAt(Transform target) { if (target != null) LookAt(target.position, new Vector3(0f, 1f, 0f)); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude < 1e-12f) return;
            rotation = Quaternion.LookRotation(d, worldUp);
        }

        // ---------------- hierarchy ----------------
        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }
        public IEnumerator GetEnumerator() => m_Children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (m_Destroyed) return;
            if (p == m_Parent) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot set parent: the new parent is a child of this transform."); return; }
            var before = SelfAndDescendants().Select(t => (t.gameObject, t.gameObject.activeInHierarchy)).ToList();
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            SetParentNoNotify(p, false);
            if (worldPositionStays) { position = wp; rotation = wr; SetWorldScaleApprox(ws); }
            if (p != null && p.gameObject.sceneData != gameObject.sceneData && p.gameObject.sceneData != null) gameObject.PlaceInScene(p.gameObject.sceneData);
            Changed();
            // activation changes caused by the move
            foreach (var (go, was) in before)
            {
                bool now = go.activeInHierarchy;
                if (was && !now) foreach (var c in go.m_Components.ToArray()) if (c is Behaviour b && IsAlive(b)) b.OnOwnerDeactivated();
            }
            gameObject.RunActivation(before.Where(x => !x.Item2).Select(x => x.Item1));
            OnParentChanged();
        }
        internal virtual void OnParentChanged() { }
        internal void SetParentNoNotify(Transform p, bool keepWorld)
        {
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = p;
            if (p != null) p.m_Children.Add(this);
            else if (m_GameObject != null) m_GameObject.m_RootOrder = GameObject.NextRootOrder();
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in cur.m_Children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent) if (t == parent) return true;
            return false;
        }

        List<Transform> SiblingList() => m_Parent != null ? m_Parent.m_Children : null;
        public int GetSiblingIndex()
        {
            var l = SiblingList();
            if (l != null) return l.IndexOf(this);
            return gameObject.sceneData != null ? gameObject.sceneData.RootIndexOf(gameObject) : 0;
        }
        public void SetSiblingIndex(int index)
        {
            var l = SiblingList();
            if (l == null) { gameObject.sceneData?.SetRootIndex(gameObject, index); return; }
            l.Remove(this);
            l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    }

    public sealed class RectTransform : Transform
    {
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchoredPosition = new Vector2(0f, 0f), m_SizeDelta = new Vector2(100f, 100f), m_Pivot = new Vector2(0.5f, 0.5f);

        public RectTransform() { }

        internal void CopyRectFrom(RectTransform o)
        {
            m_AnchorMin = o.m_AnchorMin; m_AnchorMax = o.m_AnchorMax; m_AnchoredPosition = o.m_AnchoredPosition; m_SizeDelta = o.m_SizeDelta; m_Pivot = o.m_Pivot;
        }

        Rect ParentRect => m_Parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
                float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
                return new Vector2(pr.x + ax * pr.width, pr.y + ay * pr.height);
            }
        }
        internal override Vector3 GetLocalPosition()
        {
            Vector2 r = AnchorReference;
            return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalPosition.z);
        }
        internal override void SetLocalPosition(Vector3 v)
        {
            Vector2 r = AnchorReference;
            m_AnchoredPosition = new Vector2(v.x - r.x, v.y - r.y);
            m_LocalPosition = new Vector3(v.x, v.y, v.z);
        }

        public Vector2 anchorMin { get => m_AnchorMin; set { m_AnchorMin = value; hasChanged = true; } }
        public Vector2 anchorMax { get => m_AnchorMax; set { m_AnchorMax = value; hasChanged = true; } }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set { m_AnchoredPosition = value; hasChanged = true; } }
        public Vector2 sizeDelta { get => m_SizeDelta; set { m_SizeDelta = value; hasChanged = true; } }
        public Vector2 pivot { get => m_Pivot; set { m_Pivot = value; hasChanged = true; } }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get => new Vector2(m_AnchoredPosition.x - m_SizeDelta.x * m_Pivot.x, m_AnchoredPosition.y - m_SizeDelta.y * m_Pivot.y);
            set
            {
                Vector2 cur = offsetMin; float dx = value.x - cur.x, dy = value.y - cur.y;
                m_SizeDelta = new Vector2(m_SizeDelta.x - dx, m_SizeDelta.y - dy);
                m_AnchoredPosition = new Vector2(m_AnchoredPosition.x + dx * (1f - m_Pivot.x), m_AnchoredPosition.y + dy * (1f - m_Pivot.y));
                hasChanged = true;
            }
        }
        public Vector2 offsetMax
        {
            get => new Vector2(m_AnchoredPosition.x + m_SizeDelta.x * (1f - m_Pivot.x), m_AnchoredPosition.y + m_SizeDelta.y * (1f - m_Pivot.y));
            set
            {
                Vector2 cur = offsetMax; float dx = value.x - cur.x, dy = value.y - cur.y;
                m_SizeDelta = new Vector2(m_SizeDelta.x + dx, m_SizeDelta.y + dy);
                m_AnchoredPosition = new Vector2(m_AnchoredPosition.x + dx * m_Pivot.x, m_AnchoredPosition.y + dy * m_Pivot.y);
                hasChanged = true;
            }
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            bool horizontal = edge == Edge.Left || edge == Edge.Right;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1f : 0f;
            if (horizontal)
            {
                m_AnchorMin = new Vector2(a, m_AnchorMin.y); m_AnchorMax = new Vector2(a, m_AnchorMax.y);
                m_SizeDelta = new Vector2(size, m_SizeDelta.y);
                m_AnchoredPosition = new Vector2(end ? -inset - size * (1f - m_Pivot.x) : inset + size * m_Pivot.x, m_AnchoredPosition.y);
            }
            else
            {
                m_AnchorMin = new Vector2(m_AnchorMin.x, a); m_AnchorMax = new Vector2(m_AnchorMax.x, a);
                m_SizeDelta = new Vector2(m_SizeDelta.x, size);
                m_AnchoredPosition = new Vector2(m_AnchoredPosition.x, end ? -inset - size * (1f - m_Pivot.y) : inset + size * m_Pivot.y);
            }
            hasChanged = true;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements."); return; }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements."); return; }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        internal override void OnParentChanged() { }
    }
}
