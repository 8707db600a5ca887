/*
 * Base dialog fragment that runs a dependency-injection hook during OnCreate, resolves services
 * through the SimpleDI singleton and can hide the soft keyboard.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Android.Views.InputMethods;
using Gemini.Services;
using Gemini.DependencyInjection;
using Gemini.Shared.Security;
using Gemini.ViewModels;

namespace Gemini.Fragments.DialogFragments
{
    public class BaseDialogFragment : DialogFragment
    {
        private SimpleDI simpleDi = SimpleDI.Instance;


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Runs after base.OnCreate, so subclasses have their services before OnCreateDialog or
            // later callbacks use them.
            InjectDependenciesAndInitialiseData();
        }

        protected internal virtual void InjectDependenciesAndInitialiseData()
        {

        }

        protected internal virtual T GetService<T>() where T : class
        {
            return simpleDi.Get<T>();
        }

        protected void HideKeyboard()
        {
            // Without a focused view there is no window token, so the keyboard is left alone.
            if (Activity.CurrentFocus != null)
            {
                InputMethodManager inputManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                inputManager.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, HideSoftInputFlags.None);
            }
        }
    }
}
