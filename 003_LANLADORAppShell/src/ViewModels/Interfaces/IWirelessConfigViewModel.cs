/*
 * Contract for wireless configuration: get-only options, mode flags and commands, settable
 * IpAddress and Port strings, and a selection callback.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;


namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IWirelessConfigViewModel : IBaseViewModel
    {
        ObservableCollection<string> Options { get; }
        bool ConfigureBluetooth { get;  }
        bool ConfigureTcp { get; }
        bool DeviceConnected { get; }
        string IpAddress { get; set; }
        string Port { get; set; }
        ICommand RestartMonitorCommand { get; }
        ICommand LaunchRemoteDebugAppCommand { get; }
        /// <summary>
        /// An Action&lt;int&gt; delegate rather than a command, so callers invoke it directly with
        /// the chosen index.
        /// </summary>
        Action<int> SelectedIndexChanged { get; }
    }
}
