/*
 * Exposes the current Rogue connection type and module status, both settable by callers, and
 * starts listening for the module interfaces named in the array passed to
 * ListenForModuleInterfaces.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LANLADOR.AppShell.Kernel.Services.RogueConnectivity.Enums;
using LANLADOR.AppShell.Kernel.Services.RogueConnectivity.ModuleClient;
using LANLADOR.AppShell.Kernel.Services.Interfaces;
using LANLADOR.AppShell.Services.Interfaces;
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.Kernel.Services.RogueConnectivity
{
    public interface IRogueConnectivityStateService
    {
        RogueConnectionType ConnectionType { get; set; }

        RogueConnectivityStatus ModuleConnectionStatus { get; set; }

        void ListenForModuleInterfaces(string[] moduleInterfaceNames);
    }

    
}
