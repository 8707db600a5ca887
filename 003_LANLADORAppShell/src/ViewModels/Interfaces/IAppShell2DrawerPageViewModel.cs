/*
 * Contract for a drawer page view model holding a drawer component, settable callbacks for menu
 * creation, sync and logout, and the current user and organization names.
 */
using System;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IAppShell2DrawerPageViewModel
    {
        IDrawerComponentViewModel DrawerComponentVM { get; set; }

        Action MenuCreateAction { get; set; }

        Action SyncAction { get; set; }

        Action LogoutAction { get; set; }

        string CurrentUserName { get; set; }

        string CurrentOrgName { get; set; }

        void InvokeMenuCreate();

        /// <summary>
        /// Returns a Task, unlike the synchronous InvokeMenuCreate above.
        /// </summary>
        Task CloseDrawer();
    }
}
