/*
 * Fills rows of a fiber group list from a database cursor. The framework creates an empty
 * FiberGroupListItemView through NewView and then calls BindView for each row, recycled rows
 * included. BindView builds a FiberGroup from the current cursor row through the repository,
 * stores it on the view, and updates the name, progress bar, test buttons and EFI button width.
 * The progress bar animates only when a view is rebound to the same fiber group it already showed.
 */
using Android.Content;
using Android.Database;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using FortySevenDeg.SwipeListView;
using Gemini.Activities;
using Gemini.DataAccess;
using Gemini.Repository;
using Gemini.Shared;
using Gemini.Views;

namespace Gemini.Adapters
{
    public class FiberGroupCursorAdapter : CursorAdapter
    {
        private readonly FiberGroupListActivity _baseActivity;
        private FiberGroupRepository _fiberGroupRepository;
        /// <summary>
        /// Layout width of the EFI button as read from the first row this adapter binds; every row
        /// shares it, and all later resizing starts from it.
        /// </summary>
        private int? _efiBaseWidth;

        public FiberGroupCursorAdapter(FiberGroupListActivity baseActivity, ICursor c) : base(baseActivity, c)
        {
            _baseActivity = baseActivity;
            // The repository is looked up once here and reused for every row bound.
            _fiberGroupRepository = _baseActivity.GetService<FiberGroupRepository>();
        }

        public override void BindView(View view, Context context, ICursor cursor)
        {
            var c = new DataCursor(cursor);
            var fiberGroup = _fiberGroupRepository.CreateFromCursor(c);
            var fiberGroupItemView = (FiberGroupListItemView) view;

            //don't animate the progress bar if this is a new one
            var allocateNewView = ((fiberGroupItemView.FiberGroup == null) ||
                                   (fiberGroupItemView.FiberGroup.Uid != fiberGroup.Uid));
            // The new fiber group is stored only after the Uid comparison, because that comparison
            // needs the group the view showed before. A recycled view that switches groups gets
            // its progress set directly instead of animating from the previous group's values.
            fiberGroupItemView.FiberGroup = fiberGroup;
            view.FindViewById<TextView>(Resource.Id.fgName).Text = fiberGroup.Name;

            var resultProgressBar = view.FindViewById<ResultProgressBar>(Resource.Id.fgResultProgressBar);
            if (allocateNewView)
            {
                resultProgressBar.SetProgress(fiberGroup.ProgressPass, fiberGroup.ProgressFail, fiberGroup.ProgressTotal);
            }
            else
            {
                resultProgressBar.AnimateProgress(fiberGroup.ProgressPass, fiberGroup.ProgressFail,
                    fiberGroup.ProgressTotal);
            }

            var lossButton = view.FindViewById<Button>(Resource.Id.btnLoss);
            var orlButton = view.FindViewById<Button>(Resource.Id.btnOrl);
            var efiButton = view.FindViewById<Button>(Resource.Id.btnEfi);
            var noTestsTextView = view.FindViewById<Button>(Resource.Id.noTestSetups);
            var btnContainer = view.FindViewById<LinearLayout>(Resource.Id.tableRowContainer);

            // With no test setups, the whole button container is hidden and the no-setups control
            // is shown. Otherwise each of the loss, ORL and EFI buttons is shown only when the
            // group has that kind of setup.
            if (FiberGroupExtensions.HasAnyTestSetup(fiberGroup))
            {
                lossButton.Visibility = FiberGroupExtensions.HasOlts(fiberGroup) ? ViewStates.Visible : ViewStates.Gone;
                orlButton.Visibility = FiberGroupExtensions.HasCert(fiberGroup) ? ViewStates.Visible : ViewStates.Gone;
                efiButton.Visibility = FiberGroupExtensions.HasEFI(fiberGroup) ? ViewStates.Visible : ViewStates.Gone;
                btnContainer.Visibility = ViewStates.Visible;
                noTestsTextView.Visibility =  ViewStates.Gone;
            }   
            else
            {
                noTestsTextView.Visibility = ViewStates.Visible;
                btnContainer.Visibility = ViewStates.Gone;
            }

            // Widens the EFI button past a 7-character label in proportion to length, e.g. 10
            // characters scales width by 10.5/7 = 1.5. The width is scaled from the unscaled
            // layout width, so a recycled view does not grow again on each bind.
            if (_efiBaseWidth == null)
            {
                _efiBaseWidth = efiButton.LayoutParameters.Width;
            }
            if (efiButton.Text.Length > 7)
            {
                efiButton.LayoutParameters.Width = (int) (_efiBaseWidth.Value *
                                                           ((efiButton.Text.Length + 0.5)/7)); 
            }
            else
            {
                efiButton.LayoutParameters.Width = _efiBaseWidth.Value;
            }
        }

        public override View NewView(Context context, ICursor cursor, ViewGroup parent)
        {
            return new FiberGroupListItemView(_baseActivity);
        }
    }
}
