/*
 * Contract exposing a single command for open-source license information.
 */
using System.Windows.Input;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IOpenSourceLicenseViewModel
    {
        ICommand OpenSourceLicensesCommand { get; set; }
    }
}
