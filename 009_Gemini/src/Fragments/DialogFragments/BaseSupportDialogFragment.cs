/*
 * Base support-library dialog fragment that calls an overridable setup hook right after the base
 * OnCreate. It also gives subclasses a helper that closes the soft keyboard for whichever view
 * currently has focus in the host activity.
 */
using Android.Content;
using Android.OS;
using Android.Views.InputMethods;
using Gemini.Utilities;
using Android.Support.V4.App;

namespace Gemini.Fragments.DialogFragments
{
    public class BaseSupportDialogFragment : DialogFragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Runs after base.OnCreate, so overrides can rely on the fragment being created.
            InjectDependenciesAndInitialiseData();
        }
       
        protected internal virtual void InjectDependenciesAndInitialiseData()
        {
            //No op here
        }

        protected void HideKeyboard()
        {
            // With no focused view there is no window token to pass, so the keyboard is left as it
            // is.
            if (Activity.CurrentFocus != null)
            {
                InputMethodManager inputMgr = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                inputMgr.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, 0);
            }
        }
    }
}
