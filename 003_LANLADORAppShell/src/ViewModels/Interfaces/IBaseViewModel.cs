/*
 * Base contract shared by the page view models: a logger, a navigation service, and asynchronous
 * Initialize and Uninitialize hooks.
 */
using System.Threading.Tasks;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IBaseViewModel
    {
        ILogger Logger { get; }

        INavigationService NavigationService { get; }

        Task Initialize();

        Task Uninitialize();
    }
}
