// Stand-in for Unity's UnityEngine.UI layout family (LayoutGroups, ContentSizeFitter, LayoutElement, LayoutRebuilder, LayoutUtility): settings kept, no layout computed.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
    }

    public interface ILayoutController
    {
    }

    public interface ILayoutGroup : ILayoutController
    {
    }

    public interface ILayoutSelfController : ILayoutController
    {
    }

    public interface ILayoutIgnorer
    {
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        protected LayoutGroup()
        {
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public bool childForceExpandHeight { get; set; } = true;

        public bool childControlHeight { get; set; } = true;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public VerticalLayoutGroup()
        {
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// Unity's Flexible (0) has no name in this stub, so the default constraint is an unnamed
        /// 0.
        /// </summary>
        public enum Constraint
        {
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        private int m_ConstraintCount = 2;

        public GridLayoutGroup()
        {
        }

        public Vector2 cellSize { get; set; } = new Vector2(100, 100);

        public Vector2 spacing { get; set; }

        public Constraint constraint { get; set; }

        public int constraintCount
        {
            get { return m_ConstraintCount; }
            set { m_ConstraintCount = Math.Max(1, value); }
        }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public ContentSizeFitter()
        {
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        public LayoutElement()
        {
        }

        public virtual float minHeight { get; set; } = -1;

        public virtual float preferredHeight { get; set; } = -1;

        public virtual float flexibleHeight { get; set; } = -1;
    }

    /// <summary>Headless: nothing to lay out, so rebuilds do nothing.</summary>
    public class LayoutRebuilder : ICanvasElement
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
