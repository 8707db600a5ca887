/*
 * Start and stop control for a background installer, with IsRunning reporting whether it runs.
 */
namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IBackgroundInstaller
    {
        void Start();
        void Stop();
        bool IsRunning { get; }
    }
}
