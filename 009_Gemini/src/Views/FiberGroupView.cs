/*
 * A LinearLayout that inflates the fibergroup_display layout into itself and shows one FiberGroup:
 * its name, fiber range, type, MPO polarity, splice and connection counts, and test direction. The
 * previous and next buttons and the two navigation-visibility methods all go through the host
 * Context when it is a TestActivity, passing the group last stored by Show. With any other Context
 * the buttons do nothing, and the Show...Navigation methods make them invisible.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Gemini.Activities;
using Gemini.Models;
using Gemini.Olts;
using Gemini.Shared;
using Gemini.Utilities;

namespace Gemini.Views {
    public class FiberGroupView : LinearLayout {
        /// <summary>
        /// Holds the group from the last Show that completed; it is null before the first Show and
        /// while a Show is running.
        /// </summary>
        private FiberGroup _fiberGroup;
        private TextView _fiberGroupText;
        private TextView _fiberRangeText;
        private TextView _fiberGroupTypeText;
        private TextView _fiberGroupMpoTypeText;
        private TextView _fiberGroupConnectionsSplicesText;
        private TextView _fiberGroupConnection;
        private TextView _fiberGroupTestDirectionFrom;
        private TextView _fiberGroupTestDirectionTo;
        private TextView _fiberGroupTestDirectionArrow;
        private ImageButton _previousFiberGroupButton;
        private ImageButton _nextFiberGroupButton;

        /// <summary>
        /// The as cast yields null when the Context is not a TestActivity, which every caller of
        /// this property checks.
        /// </summary>
        private TestActivity TestActivity {
            get { return this.Context as TestActivity; }
        }
        public FiberGroup FiberGroup => _fiberGroup;

        /// <summary>
        /// All three constructors run the same Initialize, so the view is built the same way
        /// whether it is created in code or from XML attributes.
        /// </summary>
        public FiberGroupView(Context context)
                : base(context) {
            Initialize(context);
        }

        public FiberGroupView(Context context, IAttributeSet attrs)
                : base(context, attrs) {
            Initialize(context);
        }

        public FiberGroupView(Context context, IAttributeSet attrs, int defStyle)
                : base(context, attrs, defStyle) {
            Initialize(context);
        }

        private void Initialize(Context context) {
            // With attachToRoot true, the layout's views become children of this view and the
            // returned view is this view, so the FindViewById lookups below search this view's own
            // children.
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.fibergroup_display, this, true);
            InitialiseFiberGroupDisplayFields(view);
            InitialiseFiberGroupNavButtons(view);
        }

        private void InitialiseFiberGroupNavButtons(View view) {
            this._previousFiberGroupButton = view.FindViewById<ImageButton>(Resource.Id.previous_fiber_group_button);
            this._nextFiberGroupButton = view.FindViewById<ImageButton>(Resource.Id.next_fiber_group_button);

            // Each handler passes the currently stored group, which is null if Show has never
            // completed.
            _previousFiberGroupButton.Click += (sender, e) => {
                if (TestActivity != null) {
                    TestActivity.OnPreviousFiberGroup(this._fiberGroup);
                }
            };
            _nextFiberGroupButton.Click += (sender, e) => {
                if (TestActivity != null) {
                    TestActivity.OnNextFiberGroup(this._fiberGroup);
                }
            };
        }

        private void InitialiseFiberGroupDisplayFields(View view) {
            this._fiberGroupText = view.FindViewById<TextView>(Resource.Id.fiber_group_text);
            this._fiberGroupTypeText = view.FindViewById<TextView>(Resource.Id.fibergroup_type_text);
            this._fiberRangeText = view.FindViewById<TextView>(Resource.Id.fiber_range_text);
            this._fiberGroupConnectionsSplicesText = view.FindViewById<TextView>(Resource.Id.fibergroup_splices_connections_text);
            this._fiberGroupMpoTypeText = view.FindViewById<TextView>(Resource.Id.fibergroup_mpo_text);
            this._fiberGroupConnection = view.FindViewById<TextView>(Resource.Id.fibergroup_connection_text);
            this._fiberGroupTestDirectionFrom = view.FindViewById<TextView>(Resource.Id.test_direction_from_text);
            this._fiberGroupTestDirectionTo = view.FindViewById<TextView>(Resource.Id.test_direction_to_text);
            this._fiberGroupTestDirectionArrow = view.FindViewById<TextView>(Resource.Id.test_direction_arrow);
        }

        public void Show(FiberGroup fiberGroup) {
            // Clearing the group first means that if reading a property below throws, the view
            // holds no group and the navigation calls receive null. The group is stored again only
            // after every field is set; a null fiberGroup throws at the FiberType read.
            this._fiberGroup = null;
            var fiberType = fiberGroup.FiberType;
            var mpoPolarity = Models.Constants.MpoPolarity.ForId(fiberGroup.MpoPolarity);
            _fiberGroupText.Text = fiberGroup.Name;
            _fiberRangeText.Text = $"{fiberGroup.StartFiber} - {fiberGroup.EndFiber}";
            _fiberGroupTypeText.Text = fiberType.Text;
            _fiberGroupConnectionsSplicesText.Text = $"{fiberGroup.SpliceCount}";
            _fiberGroupMpoTypeText.Text = mpoPolarity.Text;
            _fiberGroupConnection.Text = $"{fiberGroup.ConnectionCount}";
            SetTextDirectionText(fiberGroup);
            this._fiberGroup = fiberGroup;
        }

        public void ShowNextFiberGroupNavigation(bool show = true) {
            // A false show hides the button whatever the activity reports; a true show makes it
            // visible only when a TestActivity reports a next group for the stored group.
            var hasNextGroup = TestActivity != null && TestActivity.HasNextFiberGroup(this._fiberGroup);
            // Invisible, not Gone, keeps the button's space in the layout.
            _nextFiberGroupButton.Visibility = show && hasNextGroup ? ViewStates.Visible : ViewStates.Invisible;
        }

        public void ShowPreviousFiberGroupNavigation(bool show = true) {
            // Uses the same rule as ShowNextFiberGroupNavigation, asking the activity about a
            // previous group instead.
            var hasPreviousGroup = TestActivity != null && TestActivity.HasPreviousFiberGroup(this._fiberGroup);
            _previousFiberGroupButton.Visibility = show && hasPreviousGroup ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <summary>
        /// Hides the soft keyboard attached to the given view's window. NotAlways lets the system
        /// keep a keyboard the user opened explicitly.
        /// </summary>
        protected void UnFocus(View view) {
            InputMethodManager inputMethodManager =
                    (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.NotAlways);
        }

        private void SetTextDirectionText(FiberGroup fiberGroup) {
            string from;
            string to;
            string arrow;
            
            // The null-conditional chain yields null when the group has no cert or OLTS test
            // setup, or that setup has no direction; null falls to the default case.
            var directions = fiberGroup.GetCertOrOltsTestSetup()?.Direction?.TestDirection;
            switch (directions) {
                case TestDirections.MainToRemote:
                    from = "M";
                    to = "R";
                    arrow = Utilities.Constants.RightArrow;
                    break;
                // RemoteToMain swaps the labels to R and M but keeps the same right arrow as
                // MainToRemote.
                case TestDirections.RemoteToMain:
                    from = "R";
                    to = "M";
                    arrow = Utilities.Constants.RightArrow;
                    break;
                default:
                    // With no known direction the labels stay M and R, and the two-way arrow
                    // replaces the single one.
                    from = "M";
                    to = "R";
                    arrow = Utilities.Constants.LeftRightArrow;
                    break;
            }

            _fiberGroupTestDirectionFrom.Text = from;
            _fiberGroupTestDirectionTo.Text = to;
            _fiberGroupTestDirectionArrow.Text = arrow;
        }
    }
}
