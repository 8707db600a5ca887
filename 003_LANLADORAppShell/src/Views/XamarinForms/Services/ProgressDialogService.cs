/*
 * Factory for progress dialog view models. Each call builds a new thermometer or spinner view
 * model and gives it the thread helper, logger and navigation service this service was built with.
 * Nothing is cached, so each caller gets a dialog of its own.
 */
using System;
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.Kernel.Services.Interfaces;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;

namespace LANLADOR.AppShell.Views.XamarinForms.Services
{
    /// <summary>
    /// Makes a new progress dialog of the asked kind: a thermometer (meter) or a spinner.
    /// </summary>
    public class ProgressDialogService : IProgressDialogService
    {
        private readonly IThreadHelperService _threadHelper;
        private readonly ILogger _logger;
        private readonly INavigationService _navigationService;

        public ProgressDialogService(IThreadHelperService threadHelper, ILogger logger, INavigationService navigationService)
        {
            _threadHelper = threadHelper;
            _logger = logger;
            _navigationService = navigationService;
        }

        public IProgressDialogViewModel GetProgressDialog(ProgressMeterType progMeterType)
        {
            switch (progMeterType)
            {
                case ProgressMeterType.Thermometer:
                    return new ProgressDialogMeterViewModel(_threadHelper, _logger, _navigationService);
                case ProgressMeterType.Spinner:
                    return new ProgressDialogSpinnerViewModel(_threadHelper, _logger, _navigationService);
                default:
                    // A ProgressMeterType other than the two handled here throws
                    // ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException(nameof(progMeterType), progMeterType, null);
            }
        }
    }
}
