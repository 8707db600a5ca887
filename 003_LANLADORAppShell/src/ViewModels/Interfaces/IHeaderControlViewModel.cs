/*
 * Contract for a header control showing connection state: connect and disconnect colors, status
 * text and flags for two connections, a syncing flag, and a tap command for each connection.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IHeaderControlViewModel : IBaseViewModel
    {
        Color ConnectivityColor { get; set; }

        Color ConnectColor { get; set; }

        Color DisconnectColor { get; set; }

        string miteToConnectedText { get; set; }

        string miteToDisconnectedText { get; set; }

        string miteToConnectivity { get; set; }

        bool ShowRogueStatus { get; set; }

        bool miteToConnected { get; set; }

        bool IsSyncing { get; set; }

        string RogueConnectedText { get; set; }

        bool RogueConnected { get; set; }

        ICommand MitetoTappedCommand { get; set; }

        ICommand RogueTappedCommand { get; set; }

        Color RogueModuleConnectivityColor { get; set; }

        /// <summary>
        /// Get-only, unlike RogueModuleConnectivityColor above, so callers can read this color but
        /// not set it.
        /// </summary>
        Color RogueModuleConnectedColor { get; }
    }
}
