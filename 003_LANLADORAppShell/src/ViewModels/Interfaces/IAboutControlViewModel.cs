/*
 * Contract exposing settable application name and version text, a check-for-updates command and a
 * get-only RogueEnabled flag.
 */
using System.Windows.Input;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IAboutControlViewModel
    {
        string ApplicationName { get; set; }

        string ApplicationVersion { get; set; }

        ICommand CheckForUpdatesCommand { get; set; }

        bool RogueEnabled { get; }
    }
}
