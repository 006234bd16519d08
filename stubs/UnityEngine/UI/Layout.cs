// Stand-in for UnityEngine.UI (Unity UI package) layout: LayoutGroup, Horizontal/Vertical/GridLayoutGroup, LayoutElement (settings kept; children placed when the layout is rebuilt).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        [NonSerialized] readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

        public RectOffset padding { get { return m_Padding; } set { SetProperty(ref m_Padding, value); } }
        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { SetProperty(ref m_ChildAlignment, value); } }
        protected RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
        /// <summary>The active children that take part in the layout (not ignoring it via LayoutElement).</summary>
        protected List<RectTransform> rectChildren
        {
            get
            {
                m_RectChildren.Clear();
                var rt = rectTransform;
                if (rt == null) return m_RectChildren;
                for (int i = 0; i < rt.childCount; i++)
                {
                    var child = rt.GetChild(i) as RectTransform;
                    if (child == null || !child.gameObject.activeInHierarchy) continue;
                    var le = child.GetComponent<LayoutElement>();
                    if (le != null && le.enabled && le.ignoreLayout) continue;
                    m_RectChildren.Add(child);
                }
                return m_RectChildren;
            }
        }

        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue))) return;
            currentValue = newValue;
            SetDirty();
        }

        /// <summary>Marks the layout for rebuilding; here the children are placed at once.</summary>
        protected void SetDirty() { if (IsActive()) SetLayout(); }

        /// <summary>Places the children inside this rectangle.</summary>
        internal abstract void SetLayout();

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float availableSpace = rectTransform.rect.size[axis];
            float surplus = availableSpace - requiredSpace;
            float alignment = axis == 0 ? ((int)childAlignment % 3) * 0.5f : ((int)childAlignment / 3) * 0.5f;
            return (axis == 0 ? padding.left : padding.top) + surplus * alignment;
        }

        /// <summary>Puts a child at pos (from the top-left, pixels) along the axis, with the given size, anchored top-left.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            rect.anchorMin = Vector2.up; rect.anchorMax = Vector2.up;
            Vector2 sizeDelta = rect.sizeDelta; sizeDelta[axis] = size; rect.sizeDelta = sizeDelta;
            Vector2 anchored = rect.anchoredPosition;
            anchored[axis] = axis == 0 ? pos + size * rect.pivot[axis] : -pos - size * (1f - rect.pivot[axis]);
            rect.anchoredPosition = anchored;
        }
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos) { if (rect != null) SetChildAlongAxis(rect, axis, pos, rect.sizeDelta[axis]); }

        /// <summary>
        /// Only enabling the group and changing its settings or a child's LayoutElement re-lay the
        /// children in this stub; Unity's LayoutGroup also marks itself dirty when its own
        /// rectangle changes size or its set of children changes.
        /// </summary>
        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true, m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true, m_ChildControlHeight = true;

        /// <summary>
        /// Takes a LayoutElement's preferred size, then its min size, then the child's sizeDelta;
        /// Unity's groups instead gather min, preferred and flexible sizes from every layout
        /// component on the child, and use only sizeDelta when they do not control the child's
        /// size.
        /// </summary>
        static float ChildSize(RectTransform child, int axis)
        {
            var le = child.GetComponent<LayoutElement>();
            if (le != null && le.enabled)
            {
                float p = axis == 0 ? le.preferredWidth : le.preferredHeight;
                if (p >= 0) return p;
                float m = axis == 0 ? le.minWidth : le.minHeight;
                if (m >= 0) return m;
            }
            return child.sizeDelta[axis];
        }

        /// <summary>Stacks the children along the axis with spacing; across it they fill the padded rectangle when controlled.</summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            var children = rectChildren;
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool forceExpand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float size = rectTransform.rect.size[axis];
            float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
            bool alongOtherAxis = isVertical ^ (axis == 1);
            if (alongOtherAxis)
            {
                foreach (var child in children)
                {
                    float childSize = controlSize ? (forceExpand ? innerSize : Mathf.Min(ChildSize(child, axis), innerSize)) : child.sizeDelta[axis];
                    SetChildAlongAxis(child, axis, GetStartOffset(axis, childSize), childSize);
                }
                return;
            }
            float total = 0f;
            foreach (var child in children) total += ChildSize(child, axis);
            total += m_Spacing * Math.Max(0, children.Count - 1);
            // Spare space is shared out only when the group both controls and force-expands sizes;
            // in Unity, force-expand without size control still spreads the children across the
            // spare space.
            float extra = (forceExpand && controlSize && children.Count > 0 && total < innerSize) ? (innerSize - total) / children.Count : 0f;
            float pos = extra > 0f ? (axis == 0 ? padding.left : padding.top) : GetStartOffset(axis, total);
            foreach (var child in children)
            {
                float childSize = ChildSize(child, axis) + extra;
                if (controlSize) SetChildAlongAxis(child, axis, pos, childSize);
                else SetChildAlongAxis(child, axis, pos);
                pos += childSize + m_Spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override void SetLayout() { SetChildrenAlongAxis(0, false); SetChildrenAlongAxis(1, false); }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Vector2 cellSize { get { return m_CellSize; } set { SetProperty(ref m_CellSize, value); } }
        public Vector2 spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }
        public int constraintCount { get { return m_ConstraintCount; } set { SetProperty(ref m_ConstraintCount, Mathf.Max(1, value)); } }

        /// <summary>Places the children in cells, row or column first from the start corner (Unity's cell arithmetic).</summary>
        internal override void SetLayout()
        {
            var children = rectChildren;
            int n = children.Count;
            if (n == 0) return;
            Vector2 size = rectTransform.rect.size;
            int cellCountX, cellCountY;
            if (m_Constraint == Constraint.FixedColumnCount) { cellCountX = m_ConstraintCount; cellCountY = Mathf.CeilToInt(n / (float)cellCountX - 0.001f); }
            else if (m_Constraint == Constraint.FixedRowCount) { cellCountY = m_ConstraintCount; cellCountX = Mathf.CeilToInt(n / (float)cellCountY - 0.001f); }
            else
            {
                cellCountX = m_CellSize.x + m_Spacing.x <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((size.x - padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                cellCountY = m_CellSize.y + m_Spacing.y <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((size.y - padding.vertical + m_Spacing.y + 0.001f) / (m_CellSize.y + m_Spacing.y)));
            }
            int cornerX = (int)m_StartCorner % 2, cornerY = (int)m_StartCorner / 2;
            int cellsPerMainAxis, actualCellCountX, actualCellCountY;
            if (m_StartAxis == Axis.Horizontal)
            {
                cellsPerMainAxis = cellCountX;
                actualCellCountX = Mathf.Clamp(cellCountX, 1, n);
                actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(n / (float)cellsPerMainAxis));
            }
            else
            {
                cellsPerMainAxis = cellCountY;
                actualCellCountY = Mathf.Clamp(cellCountY, 1, n);
                actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(n / (float)cellsPerMainAxis));
            }
            Vector2 required = new Vector2(actualCellCountX * m_CellSize.x + (actualCellCountX - 1) * m_Spacing.x,
                                           actualCellCountY * m_CellSize.y + (actualCellCountY - 1) * m_Spacing.y);
            Vector2 start = new Vector2(GetStartOffset(0, required.x), GetStartOffset(1, required.y));
            for (int i = 0; i < n; i++)
            {
                int px, py;
                if (m_StartAxis == Axis.Horizontal) { px = i % cellsPerMainAxis; py = i / cellsPerMainAxis; }
                else { px = i / cellsPerMainAxis; py = i % cellsPerMainAxis; }
                if (cornerX == 1) px = actualCellCountX - 1 - px;
                if (cornerY == 1) py = actualCellCountY - 1 - py;
                SetChildAlongAxis(children[i], 0, start.x + (m_CellSize.x + m_Spacing.x) * px, m_CellSize.x);
                SetChildAlongAxis(children[i], 1, start.y + (m_CellSize.y + m_Spacing.y) * py, m_CellSize.y);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    [ExecuteInEditMode]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1;
        public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; SetDirty(); } }
        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; SetDirty(); } }
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; SetDirty(); } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; SetDirty(); } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; SetDirty(); } }

        /// <summary>Re-lays the parent group, as a changed element does in Unity.</summary>
        protected void SetDirty()
        {
            // Here the parent group is re-laid at once, and every setter calls this even when the
            // value is unchanged; Unity's LayoutElement marks the layout for a rebuild that runs
            // later in the canvas update, and only on a real change.
            if (!IsActive() || transform.parent == null) return;
            var group = transform.parent.GetComponent<LayoutGroup>();
            if (group != null && group.isActiveAndEnabled) group.SetLayout();
        }
    }
}
