/*
 * Contract for a login page: username and password text, an error message and button-enabled flag,
 * and commands for sign-in with before and after hooks, forgotten password and working offline.
 */
using System.Windows.Input;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface ILoginViewModel : IBaseViewModel
    {
        ICommand ForgotPasswordCommand { get; set; }

        ICommand SignInCommand { get; set; }

        ICommand BeforeSignInCommand { get; set; }

        ICommand AfterSignInCommand { get; set; }

        string Username { get; set; }

        string Password { get; set; }

        ICommand WorkOfflineCommand { get; set; }

        bool SignInButtonEnabled { get; set; }

        string LoginErrorMessage { get; set; }
    }
}
