/*
 * Contract for a forgot-password page that is activated with a default email, exposing the address
 * and a get-only send command.
 */
using System.Windows.Input;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IForgotPasswordViewModel : IBaseViewModel
    {
        void Activated(string defaultEmail);

        void Deactivated();

        string EmailAddress { get; set; }

        ICommand SendCommand { get; }
    }
}
