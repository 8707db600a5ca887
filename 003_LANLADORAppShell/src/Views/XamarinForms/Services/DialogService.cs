/*
 * Forwards dialog requests from view models to an injected platform dialog service, so one set of
 * methods serves both the app's own dialog interface and MvvmLight's. Each method runs the
 * platform alert call on a thread-pool task and awaits it, so callers resume only after that call
 * returns.
 */
using System;
using System.Threading.Tasks;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.Views.XamarinForms.Services
{
    public class DialogService : IDialogService, GalaSoft.MvvmLight.Views.IDialogService
    {
	    private readonly IPlatformDialogService _platformDialogService;

	    public DialogService(IPlatformDialogService platformDialogService)
	    {
		    _platformDialogService = platformDialogService;
	    }

		#region IDialogService

	    /// <summary>
	    /// Only error.Message is shown. A null error throws inside the task, and the exception
	    /// surfaces at the await.
	    /// </summary>
	    public async Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback)
	    {
		    await Task.Run(() => _platformDialogService.ShowAlert(title, error.Message, buttonText, afterHideCallback));
		}

	    public async Task ShowError(string message, string title, string buttonText, Action afterHideCallback)
	    {
			await Task.Run(() => _platformDialogService.ShowAlert(title, message, buttonText, afterHideCallback));
		}

	    /// <summary>
	    /// Behaves exactly like ShowMessageBox: one "OK" button and no callback after the alert
	    /// closes.
	    /// </summary>
	    public async Task ShowMessage(string message, string title)
	    {
			await Task.Run(() => _platformDialogService.ShowAlert(title, message, "OK", null));
		}

	    public async Task ShowMessageBox(string message, string title)
	    {
			await Task.Run(() => _platformDialogService.ShowAlert(title, message, "OK", null));
		}

	    public async Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback)
	    {
            await Task.Run(() => _platformDialogService.ShowAlert(title, message, buttonText, afterHideCallback));
		}

	    public async Task<bool> ShowMessage(
		    string message, 
		    string title, 
		    string buttonConfirmText, 
		    string buttonCancelText, 
		    Action<bool> afterHideCallback)
		{
			// Returns whatever ShowAlertConfirm yields, so the bool comes from the platform
			// service and not from this class.
			return await Task.Run(()=>_platformDialogService.ShowAlertConfirm(title, message, buttonConfirmText, buttonCancelText, afterHideCallback));
		}
	    #endregion
    }
}
