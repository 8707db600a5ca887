/*
 * Contract exposing wake-lock and timer state and commands only as getters, so callers cannot
 * assign them through it.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;


namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IWakeLockViewModel : IBaseViewModel
    {
        bool LockHeld { get; }
        bool TimerRunning { get; }
        bool LockSupported { get; }
        string Time { get; }
        ICommand LockCommand { get; }
        ICommand TimerCommand { get; }
    }
}
