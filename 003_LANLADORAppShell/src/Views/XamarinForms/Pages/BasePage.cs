using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.RoguePlatform.CoreServices;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
	/// <summary>
	/// Base for pages whose view model is bound on appear and, when it implements IBaseViewModel,
	/// initialized after appearing and uninitialized after disappearing.
	/// </summary>
	public abstract class BasePage<T> : ContentPage
	{
        #region Properties
        public abstract T ViewModel { get; }
		#endregion

        #region Events
        protected override void OnAppearing()
		{
            base.OnAppearing();

            BindingContext = ViewModel;

            // Initialize runs off the UI thread and is not awaited, so the page can show before
            // the model is ready.
            Task.Run(async () =>
            {
                try
                {
                    if (ViewModel is IBaseViewModel)
                    {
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

            Task.Run(async () =>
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
                    // thread, and only after Uninitialize has finished or failed.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BindingContext = null;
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
