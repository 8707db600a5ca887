/*
 * Contract that returns a progress dialog view model selected by a ProgressMeterType value.
 */
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.AppCore.Enums;

namespace LANLADOR.AppShell.Views.XamarinForms.Services
{
    public interface IProgressDialogService
    {
        IProgressDialogViewModel GetProgressDialog(ProgressMeterType progMeterType);
    }
}
