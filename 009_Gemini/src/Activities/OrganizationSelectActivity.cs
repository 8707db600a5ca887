using Android.App;
using Android.OS;
using Gemini.Fragments;

namespace Gemini.Activities
{
    /// <summary>
    /// Hosts the organization choice after a sign-in with several organizations; leaving it with
    /// back cancels the choice, which signs the user out.
    /// </summary>
    [Activity(Label = "Organizations", Theme = "@style/Gemini", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class OrganizationSelectActivity : BaseFragmentActivity
    {
        private OrganizationSelectFragment _fragment;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _fragment = new OrganizationSelectFragment();
            SupportFragmentManager.BeginTransaction().Replace(Android.Resource.Id.Content, _fragment).Commit();
        }

        public override void OnBackPressed()
        {
            _fragment.Cancel();
            base.OnBackPressed();
        }
    }
}
