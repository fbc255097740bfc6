// Stand-in for Unity's UnityEngine.UI layout family (LayoutGroups, ContentSizeFitter, LayoutElement, LayoutRebuilder, LayoutUtility): settings kept, no layout computed.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();

        void CalculateLayoutInputVertical();

        float minWidth { get; }

        float preferredWidth { get; }

        float flexibleWidth { get; }

        float minHeight { get; }

        float preferredHeight { get; }

        float flexibleHeight { get; }

        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();

        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController
    {
    }

    public interface ILayoutSelfController : ILayoutController
    {
    }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        private RectOffset m_Padding = new RectOffset();
        private TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        protected LayoutGroup()
        {
        }

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }

        public TextAnchor childAlignment
        {
            get { return m_ChildAlignment; }
            set { m_ChildAlignment = value; }
        }

        protected RectTransform rectTransform => transform as RectTransform;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth => 0;

        public virtual float preferredWidth => 0;

        public virtual float flexibleWidth => -1;

        public virtual float minHeight => 0;

        public virtual float preferredHeight => 0;

        public virtual float flexibleHeight => -1;

        public virtual int layoutPriority => 0;

        public virtual void SetLayoutHorizontal()
        {
        }

        public virtual void SetLayoutVertical()
        {
        }

        protected void SetDirty()
        {
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        public bool childForceExpandWidth { get; set; } = true;

        public bool childForceExpandHeight { get; set; } = true;

        public bool childControlWidth { get; set; } = true;

        public bool childControlHeight { get; set; } = true;

        public bool childScaleWidth { get; set; }

        public bool childScaleHeight { get; set; }

        public bool reverseArrangement { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public HorizontalLayoutGroup()
        {
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public VerticalLayoutGroup()
        {
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner
        {
            UpperLeft = 0,
            UpperRight = 1,
            LowerLeft = 2,
            LowerRight = 3
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        private int m_ConstraintCount = 2;

        public GridLayoutGroup()
        {
        }

        public Corner startCorner { get; set; }

        public Axis startAxis { get; set; }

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
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        public ContentSizeFitter()
        {
        }

        public FitMode horizontalFit { get; set; }

        public FitMode verticalFit { get; set; }

        public virtual void SetLayoutHorizontal()
        {
        }

        public virtual void SetLayoutVertical()
        {
        }

        protected void SetDirty()
        {
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth,
            FitInParent,
            EnvelopeParent
        }

        public AspectMode aspectMode { get; set; }

        public float aspectRatio { get; set; } = 1;

        public virtual void SetLayoutHorizontal()
        {
        }

        public virtual void SetLayoutVertical()
        {
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        public LayoutElement()
        {
        }

        public virtual bool ignoreLayout { get; set; }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth { get; set; } = -1;

        public virtual float minHeight { get; set; } = -1;

        public virtual float preferredWidth { get; set; } = -1;

        public virtual float preferredHeight { get; set; } = -1;

        public virtual float flexibleWidth { get; set; } = -1;

        public virtual float flexibleHeight { get; set; } = -1;

        public virtual int layoutPriority { get; set; } = 1;
    }

    /// <summary>Headless: nothing to lay out, so rebuilds do nothing.</summary>
    public class LayoutRebuilder : ICanvasElement
    {
        private RectTransform m_ToRebuild;

        public Transform transform => m_ToRebuild;

        public bool IsDestroyed()
        {
            return m_ToRebuild == null;
        }

        public void Rebuild(CanvasUpdate executing)
        {
        }

        public void LayoutComplete()
        {
        }

        public void GraphicUpdateComplete()
        {
        }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        }

        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        }

        public static float GetFlexibleSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);
        }

        public static float GetMinWidth(RectTransform rect)
        {
            return GetLayoutProperty(rect, e => e.minWidth, 0);
        }

        public static float GetPreferredWidth(RectTransform rect)
        {
            return Mathf.Max(GetMinWidth(rect), GetLayoutProperty(rect, e => e.preferredWidth, 0));
        }

        public static float GetFlexibleWidth(RectTransform rect)
        {
            return GetLayoutProperty(rect, e => e.flexibleWidth, 0);
        }

        public static float GetMinHeight(RectTransform rect)
        {
            return GetLayoutProperty(rect, e => e.minHeight, 0);
        }

        public static float GetPreferredHeight(RectTransform rect)
        {
            return Mathf.Max(GetMinHeight(rect), GetLayoutProperty(rect, e => e.preferredHeight, 0));
        }

        public static float GetFlexibleHeight(RectTransform rect)
        {
            return GetLayoutProperty(rect, e => e.flexibleHeight, 0);
        }

        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            ILayoutElement dummy;
            return GetLayoutProperty(rect, property, defaultValue, out dummy);
        }

        /// <summary>Value from the highest-priority enabled ILayoutElement on rect (values below 0 are ignored).</summary>
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
        {
            source = null;
            if (rect == null)
            {
                return 0;
            }
            float min = defaultValue;
            int maxPriority = int.MinValue;
            foreach (Component c in rect.GetComponents<Component>())
            {
                ILayoutElement layoutComp = c as ILayoutElement;
                if (layoutComp == null)
                {
                    continue;
                }
                if (c is Behaviour b && !b.isActiveAndEnabled)
                {
                    continue;
                }
                int priority = layoutComp.layoutPriority;
                if (priority < maxPriority)
                {
                    continue;
                }
                float prop = property(layoutComp);
                if (prop < 0)
                {
                    continue;
                }
                if (priority > maxPriority)
                {
                    min = prop;
                    maxPriority = priority;
                    source = layoutComp;
                }
                else if (prop > min)
                {
                    min = prop;
                    source = layoutComp;
                }
            }
            return min;
        }
    }
}
