// Stands in for UnityEngine.UI LayoutGroup, HorizontalOrVerticalLayoutGroup, HorizontalLayoutGroup, VerticalLayoutGroup and
// GridLayoutGroup. Children keep their own sizes (the groups don't measure text or images) and are placed for real:
// one after another with padding, spacing and alignment, or cell by cell in a grid.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; SetDirty(); } }

        protected RectTransform rectTransform { get { return transform as RectTransform; } }
        protected List<RectTransform> rectChildren { get { return m_RectChildren; } }

        // The active children with a RectTransform take part.
        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i) as RectTransform;
                // Unity also leaves out children whose ILayoutIgnorer, such as a LayoutElement,
                // sets ignoreLayout; here every active RectTransform child is laid out.
                if (child != null && child.gameObject.activeInHierarchy) m_RectChildren.Add(child);
            }
        }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        // Places a child at pos from the parent's left (axis 0) or top (axis 1) edge.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
        }

        // Where content of the given size starts along the axis, from the alignment.
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float available = rectTransform.rect.size[axis];
            float alignment = axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;
            return (axis == 0 ? padding.left : padding.top) + (available - required) * alignment;
        }

        protected void SetDirty()
        {
            if (!IsActive() || rectTransform == null) return;
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnDisable() { SetDirty(); base.OnDisable(); }
        /// <summary>
        /// Unity's groups also mark themselves dirty when children are added, removed or reordered;
        /// this stub does not, so such a change is laid out only by a rebuild started some other
        /// way.
        /// </summary>
        protected override void OnRectTransformDimensionsChange() { base.OnRectTransformDimensionsChange(); SetDirty(); }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ReverseArrangement;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; SetDirty(); } }

        // Along the group's axis the children follow one another; across it a controlled, expanded child fills the inner size.
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float inner = rectTransform.rect.size[axis] - (axis == 0 ? padding.horizontal : padding.vertical);
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            if (isVertical == (axis == 1))
            {
                // Along the axis, Unity's force-expand and child-control settings share out
                // leftover space and resize children; here both are ignored, each child keeps its
                // width or height, and leftover space only shifts the run by alignment.
                float total = 0f;
                foreach (var child in rectChildren) total += child.rect.size[axis];
                total += m_Spacing * Mathf.Max(0, rectChildren.Count - 1);
                float pos = GetStartOffset(axis, total);
                for (int n = 0; n < rectChildren.Count; n++)
                {
                    var child = rectChildren[m_ReverseArrangement ? rectChildren.Count - 1 - n : n];
                    float size = child.rect.size[axis];
                    SetChildAlongAxis(child, axis, pos, size);
                    pos += size + m_Spacing;
                }
            }
            else
            {
                foreach (var child in rectChildren)
                {
                    float size = control && expand ? inner : child.rect.size[axis];
                    SetChildAlongAxis(child, axis, GetStartOffset(axis, size), size);
                }
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, false); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, false); }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; SetDirty(); } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; SetDirty(); } }
        public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; SetDirty(); } }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); SetDirty(); } }

        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { SetCells(0); }
        public override void SetLayoutVertical() { SetCells(1); }

        void SetCells(int axis)
        {
            int n = rectChildren.Count;
            if (n == 0) return;
            Vector2 size = rectTransform.rect.size;
            int cellsX, cellsY;
            if (m_Constraint == Constraint.FixedColumnCount) { cellsX = m_ConstraintCount; cellsY = Mathf.CeilToInt(n / (float)cellsX); }
            else if (m_Constraint == Constraint.FixedRowCount) { cellsY = m_ConstraintCount; cellsX = Mathf.CeilToInt(n / (float)cellsY); }
            else
            {
                cellsX = m_CellSize.x + m_Spacing.x <= 0f ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((size.x - padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                cellsY = m_CellSize.y + m_Spacing.y <= 0f ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((size.y - padding.vertical + m_Spacing.y + 0.001f) / (m_CellSize.y + m_Spacing.y)));
            }
            int cornerX = (int)m_StartCorner % 2, cornerY = (int)m_StartCorner / 2;
            int perLine = m_StartAxis == Axis.Horizontal ? Mathf.Clamp(cellsX, 1, n) : Mathf.Clamp(Mathf.CeilToInt(n / (float)Mathf.Max(1, cellsY)), 1, n);
            int lines = m_StartAxis == Axis.Horizontal ? Mathf.CeilToInt(n / (float)perLine) : Mathf.Clamp(cellsY, 1, n);
            int actualX = m_StartAxis == Axis.Horizontal ? perLine : Mathf.CeilToInt(n / (float)lines);
            int actualY = m_StartAxis == Axis.Horizontal ? lines : Mathf.Clamp(cellsY, 1, n);
            Vector2 required = new Vector2(actualX * m_CellSize.x + (actualX - 1) * m_Spacing.x, actualY * m_CellSize.y + (actualY - 1) * m_Spacing.y);
            float start = GetStartOffset(axis, required[axis]);
            for (int i = 0; i < n; i++)
            {
                int x, y;
                if (m_StartAxis == Axis.Horizontal) { x = i % actualX; y = i / actualX; }
                else { x = i / actualY; y = i % actualY; }
                if (cornerX == 1) x = actualX - 1 - x;
                if (cornerY == 1) y = actualY - 1 - y;
                int index = axis == 0 ? x : y;
                SetChildAlongAxis(rectChildren[i], axis, start + (m_CellSize[axis] + m_Spacing[axis]) * index, m_CellSize[axis]);
            }
        }
    }
}
