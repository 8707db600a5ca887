/*
 * Binds a page to its view model when shown and unbinds it when hidden. On appearing, the view
 * model is set as the binding context and, if it is an IBaseViewModel, initialized on a pool
 * thread once any earlier Uninitialize has settled. On disappearing, Uninitialize runs in the
 * background and the binding is then cleared. The two handlers share _uninitializeTask and
 * _appearCount.
 */
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.RoguePlatform.CoreServices;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
	public abstract class BasePage<T> : ContentPage
	{
        #region Properties
        public abstract T ViewModel { get; }

        /// <summary>
        /// Starts completed so the first appearance has nothing to wait for; each disappearance
        /// replaces it with its uninitialize chain.
        /// </summary>
        private Task _uninitializeTask = Task.FromResult(0);
        private int _appearCount;
		#endregion

        #region Events
        protected override void OnAppearing()
		{
            base.OnAppearing();

            _appearCount++;
            BindingContext = ViewModel;
            // Read on the UI thread before Task.Run, so Initialize waits for the chain from the
            // latest disappearance.
            var pending = _uninitializeTask;

            Task.Run(async () =>
            {
                // Nothing awaits this task, so failures are logged here rather than thrown.
                try
                {
                    if (ViewModel is IBaseViewModel)
                    {
                        await pending;
                        await (ViewModel as IBaseViewModel).Initialize();
                    }
                }
                catch (Exception e)
                {
                    (ViewModel as IBaseViewModel)?.Logger.Exception("OnAppearing Exception: ", e);
                }
            });
        }

        protected override void OnDisappearing()
		{
            base.OnDisappearing();

            // Example: shown once, count 1 is captured; if the page reappears before the clear,
            // the count becomes 2 and the binding stays.
            var generation = _appearCount;
            _uninitializeTask = Task.Run(async () =>
            {
                try
                {
                    if (ViewModel is IBaseViewModel)
                    {
                        await (ViewModel as IBaseViewModel).Uninitialize();
                    }
                }
                catch (Exception e)
                {
                    (ViewModel as IBaseViewModel)?.Logger.Exception("OnDisappearing Exception: ", e);
                }
            }).ContinueWith((arg) =>
            {
                try
                {
                    // The continuation runs on a pool thread, so the binding is cleared on the UI
                    // thread, only after Uninitialize has finished or failed, and only if the page
                    // has not been shown again meanwhile.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (generation == _appearCount)
                        {
                            BindingContext = null;
                        }
                    });
                }
                catch (Exception e)
                {
                    (ViewModel as IBaseViewModel)?.Logger.Exception("OnDisappearing Exception: ", e);
                }
            });
        }
        #endregion
    }
}
