/*
 * Puts the preference fragment in the content area, under the base activity's title set to the
 * settings label.
 */
using Android.App;
using Android.OS;
using CommonServiceLocator;
using Gemini.Fragments.Preferences;

namespace Gemini.Activities
{
    /// <summary>
    /// Hosts the settings and about screen.
    /// </summary>
    [Activity(Label = "Preferences", Theme = "@style/Gemini", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class PreferenceActivity : BaseFragmentActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _titleText.Text = Resources.GetString(Resource.String.nav_drawer_settings);

            // On re-creation the fragment manager restores the fragment itself, so adding it again
            // would stack a second copy.
            if (savedInstanceState == null)
            {
                SupportFragmentManager.BeginTransaction().Replace(Android.Resource.Id.Content, ServiceLocator.Current.GetInstance<GeminiPreferenceFragment>()).Commit();
            }
        }
    }
}
