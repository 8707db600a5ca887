using Android.App;
using Android.OS;
using CommonServiceLocator;
using Gemini.Fragments;
using Gemini.Fragments.Limits;
using Gemini.Models;
using Gemini.ViewModels;

namespace Gemini.Activities
{
    /// <summary>
    /// Shows one limit, named in the launching intent with its loss-threshold type: the limit's
    /// name as the title and the details fragment of that type.
    /// </summary>
    [Activity(Label = "Limit", ParentActivity = typeof(LimitListActivity), Theme = "@style/Gemini", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LimitDetailsActivity : BaseFragmentActivity
    {
        public LimitDetailsViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            string limitId = Intent.GetStringExtra(Limit.PARAM_ID);
            ViewModel = ServiceLocator.Current.GetInstance<LimitDetailsViewModel>();
            ViewModel.NavigatedTo(limitId);
            _titleText.Text = ViewModel.Title;

            if (savedInstanceState == null)
            {
                var fragment = CreateFragment(Intent.GetStringExtra(Limit.TYPE));
                var arguments = new Bundle();
                arguments.PutString(Limit.PARAM_ID, limitId);
                fragment.Arguments = arguments;
                SupportFragmentManager.BeginTransaction().Replace(Android.Resource.Id.Content, fragment).Commit();
            }
        }

        /// <summary>
        /// Any type other than fiber loss or ORL loss is shown as total loss.
        /// </summary>
        private BaseFragment CreateFragment(string lossThresholdType)
        {
            if (lossThresholdType == Limit.LOSS_THRESHOLD_FIBER)
            {
                return ServiceLocator.Current.GetInstance<LimitDetailsFiberLossFragment>();
            }
            if (lossThresholdType == Limit.LOSS_THRESHOLD_ORL)
            {
                return ServiceLocator.Current.GetInstance<LimitDetailsOrlLossFragment>();
            }
            return ServiceLocator.Current.GetInstance<LimitDetailsTotalLossFragment>();
        }
    }
}
