/*
 * Base fragment that runs an overridable setup hook right after base OnCreate; subclasses override
 * the hook and resolve services through GetService from the shared SimpleDI instance.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Gemini.DependencyInjection;
using Gemini.Activities;
using Gemini.Views;

namespace Gemini.Fragments
{
    public class BaseFragment : Fragment
    {
        private readonly SimpleDI simpleDi = SimpleDI.Instance;

        /// <summary>
        /// Null when no activity is attached or the host is not a BaseFragmentActivity, because of
        /// the as cast.
        /// </summary>
        protected BaseFragmentActivity BaseActivity => Activity as BaseFragmentActivity;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InjectDependenciesAndInitialiseData();
        }

        protected internal virtual void InjectDependenciesAndInitialiseData()
        { }

        protected internal virtual T GetService<T>() where T : class {
            return simpleDi.Get<T>();
        }

        public void DisplayTurboToast(string message)
        {
            var ctv = new CustomToastView(this.Activity);
            ctv.Show(message);
        }
    }
}
