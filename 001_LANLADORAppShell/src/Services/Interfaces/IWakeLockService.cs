using System;

namespace LANLADOR.AppShell.Services.Interfaces
{
    /// <summary>
    /// This service request locks the screen on so the display doesn't shut off
    /// Examples are Android's Power Manager / WakeLock and iOS Application.IdleTimerDisabled
    /// </summary>
    public interface IWakeLockService
    {
        IWakeLock RequestLock(string lockFunction);
        /// <summary>
        /// Returns a lock that is released when disposed, for use in a using block.
        /// </summary>
        IDisposable RequestDisposableLock(string lockFunction);
    }

    public interface IWakeLock : IDisposable
    {
        /// <summary>
        /// A timeout of 0 is the default.
        /// </summary>
        void Acquire(int timeout = 0);

        void Release();

        bool IsHeld();
    }
}
