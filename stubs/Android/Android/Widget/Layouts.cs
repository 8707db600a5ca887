// Stands in for Mono.Android's Android.Widget layouts (FrameLayout, LinearLayout, RelativeLayout, TableLayout,
// TableRow, ScrollView, RadioGroup, ...): view groups that keep their children and the children's layout
// parameters; nothing is measured.
using System;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Layout view groups that only hold children and their layout parameters: constructors read a
    /// few XML attributes such as orientation, layout_weight and checkedButton, scroll views store
    /// an offset, and a radio group keeps one checked id and notifies its listener and event;
    /// nothing is measured or drawn.
    /// </summary>
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public FrameLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            return new LayoutParams(Context, attrs);
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height)
            {
                Gravity = gravity;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs != null && attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "orientation") == "vertical")
                Orientation = Orientation.Vertical;
        }

        /// <summary>
        /// The style arguments are ignored here, unlike Android, which applies the given default
        /// style to the new layout.
        /// </summary>
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs)
        {
        }

        public LinearLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        public float WeightSum { get; set; } = -1f;

        public void SetGravity(GravityFlags gravity)
        {
            Gravity = gravity;
        }

        public GravityFlags Gravity { get; set; }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            return new LayoutParams(Context, attrs);
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                float weight;
                string value = attrs == null ? null : attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "layout_weight");
                if (value != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
                    Weight = weight;
            }

            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public const int True = -1;

        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public RelativeLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            return new LayoutParams(Context, attrs);
        }

        public new class LayoutParams : MarginLayoutParams
        {
            private readonly int[] _rules = new int[22];

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
            }

            public void AddRule(LayoutRules verb)
            {
                _rules[(int)verb] = True;
            }

            public void AddRule(LayoutRules verb, int subject)
            {
                _rules[(int)verb] = subject;
            }

            public void RemoveRule(LayoutRules verb)
            {
                _rules[(int)verb] = 0;
            }

            public int[] GetRules()
            {
                return _rules;
            }
        }
    }

    public enum LayoutRules
    {
        LeftOf = 0,
        RightOf = 1,
        Above = 2,
        Below = 3,
        AlignBaseline = 4,
        AlignLeft = 5,
        AlignTop = 6,
        AlignRight = 7,
        AlignBottom = 8,
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15,
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Vertical;
        }

        /// <summary>
        /// Empty body: the column setting is dropped, unlike Android's TableLayout, which records
        /// it and uses it when laying out columns.
        /// </summary>
        public void SetColumnStretchable(int columnIndex, bool isStretchable)
        {
        }

        public void SetColumnShrinkable(int columnIndex, bool isShrinkable)
        {
        }

        public void SetColumnCollapsed(int columnIndex, bool isCollapsed)
        {
        }

        public bool StretchAllColumns { get; set; }

        /// <summary>
        /// TableLayout does not override GenerateLayoutParams in this stub, so inflated children
        /// get LinearLayout.LayoutParams, unlike Android, which gives them
        /// TableLayout.LayoutParams.
        /// </summary>
        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height, weight)
            {
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
            }
        }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context)
        {
        }

        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams() : base(MatchParent, WrapContent)
            {
            }

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height, weight)
            {
            }

            public LayoutParams(int column) : base(MatchParent, WrapContent)
            {
                Column = column;
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
            }

            public int Column { get; set; } = -1;
            public int Span { get; set; } = 1;
        }
    }

    public class TwoLineListItem : RelativeLayout
    {
        public TwoLineListItem(Context context) : base(context)
        {
        }

        public TwoLineListItem(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TextView Text1
        {
            get { return FindViewById<TextView>(Android.Resource.Id.Text1); }
        }

        public TextView Text2
        {
            get { return FindViewById<TextView>(Android.Resource.Id.Text2); }
        }
    }

    /// <summary>A scrolling frame: the scroll position is kept.</summary>
    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ScrollView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ScrollX { get; private set; }
        public int ScrollY { get; private set; }

        /// <summary>
        /// The offset is stored as given, with no clamping to the child's extent as Android's
        /// ScrollView does, so FullScroll below leaves ScrollY at int.MaxValue.
        /// </summary>
        public virtual void ScrollTo(int x, int y)
        {
            ScrollX = x;
            ScrollY = y;
        }

        /// <summary>
        /// Jumps at once, where Android animates the scroll.
        /// </summary>
        public void SmoothScrollTo(int x, int y)
        {
            ScrollTo(x, y);
        }

        public bool FullScroll(FocusSearchDirection direction)
        {
            ScrollTo(0, direction == FocusSearchDirection.Down ? int.MaxValue : 0);
            return true;
        }
    }

    /// <summary>
    /// Derives from ScrollView in this stub, so its scroll calls move ScrollY like a vertical view;
    /// in Android, HorizontalScrollView derives from FrameLayout and scrolls horizontally.
    /// </summary>
    public class HorizontalScrollView : ScrollView
    {
        public HorizontalScrollView(Context context) : base(context)
        {
        }

        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>A group of radio buttons of which at most one is checked; a change raises CheckedChange with its id.</summary>
    public class RadioGroup : LinearLayout
    {
        private IOnCheckedChangeListener _listener;

        public RadioGroup(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs == null || attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "orientation") == null)
                Orientation = Orientation.Vertical;
            CheckedRadioButtonId = attrs == null ? NoId : attrs.GetAttributeResourceValue(XmlAttributeSet.AndroidNamespace, "checkedButton", NoId);
        }

        public RadioGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public int CheckedRadioButtonId { get; private set; } = NoId;

        public void Check(int id)
        {
            if (id != NoId && id == CheckedRadioButtonId)
                return;
            if (id == NoId)
            {
                ClearCheck();
                return;
            }
            var button = FindViewById<RadioButton>(id);
            if (button != null)
                button.Checked = true;
            else
                SetChecked(id);
        }

        public void ClearCheck()
        {
            var old = CheckedRadioButtonId == NoId ? null : FindViewById<RadioButton>(CheckedRadioButtonId);
            CheckedRadioButtonId = NoId;
            if (old != null)
                old.Checked = false;
            Raise(NoId);
        }

        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener)
        {
            _listener = listener;
        }

        public override void OnViewAdded(View child)
        {
            var button = child as RadioButton;
            if (button != null && button.Checked)
                ChildChecked(button);
        }

        /// <summary>A child radio button became checked: the others are unchecked and the group's listeners hear of it.</summary>
        internal void ChildChecked(RadioButton button)
        {
            if (button.Id == NoId)
                button.Id = Math.Abs(button.GetHashCode());
            SetChecked(button.Id);
        }

        private void SetChecked(int id)
        {
            int old = CheckedRadioButtonId;
            CheckedRadioButtonId = id;
            foreach (RadioButton other in Descendants().OfType<RadioButton>().Where(b => b.Id != id && b.Checked).ToList())
                other.Checked = false;
            if (old != id)
                Raise(id);
        }

        private void Raise(int id)
        {
            if (_listener != null)
                _listener.OnCheckedChanged(this, id);
            if (CheckedChange != null)
                CheckedChange(this, new CheckedChangeEventArgs(id));
        }

        public interface IOnCheckedChangeListener : Android.Runtime.IJavaObject
        {
            void OnCheckedChanged(RadioGroup group, int checkedId);
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId)
            {
                CheckedId = checkedId;
            }

            public int CheckedId { get; private set; }
        }
    }
}
