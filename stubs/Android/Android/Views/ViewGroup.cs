// Stands in for Mono.Android's Android.Views.ViewGroup: a view that holds child views in order, with their
// layout parameters as the layout XML or the code gives them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    public enum DescendantFocusability
    {
        BeforeDescendants = 131072,
        AfterDescendants = 262144,
        BlockDescendants = 393216,
    }

    public interface IViewManager : Android.Runtime.IJavaObject
    {
        void AddView(View view, ViewGroup.LayoutParams @params);
        void RemoveView(View view);
    }

    public abstract partial class ViewGroup : View, IViewParent, IViewManager
    {
        private readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        IViewParent IViewParent.Parent
        {
            get { return Parent; }
        }

        public int ChildCount
        {
            get { return _children.Count; }
        }

        public virtual DescendantFocusability DescendantFocusability { get; set; } = DescendantFocusability.BeforeDescendants;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        public int IndexOfChild(View child)
        {
            return _children.IndexOf(child);
        }

        public virtual void AddView(View child)
        {
            AddView(child, -1);
        }

        public virtual void AddView(View child, int index)
        {
            AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        }

        public virtual void AddView(View child, int width, int height)
        {
            // Android builds these params with GenerateDefaultLayoutParams and then sets the width
            // and height on them, so a subclass's own params type carries through; this stub
            // always makes a plain LayoutParams.
            AddView(child, -1, new LayoutParams(width, height));
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            AddView(child, -1, @params);
        }

        /// <summary>
        /// The params are stored as given; Android first runs checkLayoutParams and, when they do
        /// not fit, converts them with GenerateLayoutParams.
        /// </summary>
        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.ParentView != null)
                throw new Java.Lang.RuntimeException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            View oldRoot = child.RootView;
            child.LayoutParameters = @params;
            child.ParentView = this;
            if (index < 0 || index > _children.Count)
                _children.Add(child);
            else
                _children.Insert(index, child);
            child.DropFocusFrom(oldRoot);
            OnViewAdded(child);
            if (IsAttachedToWindow)
                NotifyAttached(child, true);
        }

        public virtual void RemoveView(View view)
        {
            int index = _children.IndexOf(view);
            if (index >= 0)
                RemoveViewAt(index);
        }

        public virtual void RemoveViewAt(int index)
        {
            View child = _children[index];
            bool attached = IsAttachedToWindow;
            if (child.HasFocus)
                child.FindFocus().ClearFocus();
            _children.RemoveAt(index);
            child.ParentView = null;
            OnViewRemoved(child);
            if (attached)
                NotifyAttached(child, false);
        }

        public virtual void RemoveAllViews()
        {
            while (_children.Count > 0)
                RemoveViewAt(_children.Count - 1);
        }

        public void RemoveAllViewsInLayout()
        {
            RemoveAllViews();
        }

        public virtual void OnViewAdded(View child)
        {
        }

        public virtual void OnViewRemoved(View child)
        {
        }

        /// <summary>Tells a subtree it joined or left a window.</summary>
        internal static void NotifyAttached(View view, bool attached)
        {
            foreach (View v in view.Descendants().ToList())
            {
                if (attached)
                    v.OnAttachedToWindow();
                else
                    v.OnDetachedFromWindow();
            }
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
                return this;
            foreach (View child in Children())
            {
                View found = child.FindViewTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        internal override IEnumerable<View> Children()
        {
            return _children.ToList();
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            return base.DispatchTouchEvent(e);
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        /// <summary>The layout parameters of a child from its layout_* attributes.</summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            // Android's ViewGroup returns a plain LayoutParams here; this stub gives
            // MarginLayoutParams, so every group reads the layout_margin attributes.
            return new MarginLayoutParams(Context, attrs);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source)
            {
                Width = source.Width;
                Height = source.Height;
            }

            public LayoutParams(Context c, IAttributeSet attrs)
            {
                Width = Size(c, attrs, "layout_width");
                Height = Size(c, attrs, "layout_height");
            }

            public int Width { get; set; }
            public int Height { get; set; }

            /// <summary>A layout size attribute: match_parent/fill_parent, wrap_content, or a dimension in pixels.</summary>
            internal static int Size(Context c, IAttributeSet attrs, string name)
            {
                string value = attrs == null ? null : attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, name);
                // A missing layout_width or layout_height gives WrapContent in this stub, unlike
                // Android, which throws.
                if (value == null || value == "wrap_content")
                    return WrapContent;
                if (value == "match_parent" || value == "fill_parent")
                    return MatchParent;
                return Dimension(c, value);
            }

            internal static int Dimension(Context c, string value)
            {
                if (string.IsNullOrEmpty(value))
                    return 0;
                Android.Content.Res.Resources resources = c == null ? Android.Content.Res.Resources.System : c.Resources;
                float pixels;
                return TypedValue.TryParseDimension(resources.Resolve(value), resources.DisplayMetrics, out pixels) ? (int)pixels : 0;
            }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                var margins = source as MarginLayoutParams;
                if (margins != null)
                    SetMargins(margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin);
            }

            public MarginLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                if (attrs == null)
                    return;
                // Here each side's own attribute wins over layout_margin; on Android a
                // layout_margin that is present sets all four sides and the side attributes are
                // ignored.
                int all = Dimension(c, attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "layout_margin"));
                LeftMargin = Margin(c, attrs, all, "layout_marginLeft", "layout_marginStart");
                TopMargin = Margin(c, attrs, all, "layout_marginTop");
                RightMargin = Margin(c, attrs, all, "layout_marginRight", "layout_marginEnd");
                BottomMargin = Margin(c, attrs, all, "layout_marginBottom");
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }

            private static int Margin(Context c, IAttributeSet attrs, int all, params string[] names)
            {
                foreach (string name in names)
                {
                    string value = attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, name);
                    if (value != null)
                        return Dimension(c, value);
                }
                return all;
            }
        }
    }
}
