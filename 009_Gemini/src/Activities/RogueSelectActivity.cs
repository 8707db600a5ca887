using Android.App;
using Android.OS;
using Gemini.Fragments;

namespace Gemini.Activities
{
    /// <summary>
    /// Hosts the Rogue device choice: scanning a device's QR code, pairing and connecting.
    /// </summary>
    [Activity(Label = "Pair", Theme = "@style/Gemini", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class RogueSelectActivity : BaseFragmentActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (savedInstanceState == null)
            {
                SupportFragmentManager.BeginTransaction().Replace(Android.Resource.Id.Content, new RogueSelectFragment()).Commit();
            }
        }

        /// <summary>
        /// Closes the screen once the Rogue is connected, back to the screen that opened it.
        /// </summary>
        public void ExecuteDone()
        {
            RunOnUiThread(Finish);
        }
    }
}
