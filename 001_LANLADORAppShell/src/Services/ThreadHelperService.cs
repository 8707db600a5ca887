using System;
using LANLADOR.AppShell.Kernel.Services.Interfaces;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Services
{
    /// <summary>
    /// Knows the UI thread by the id recorded at start (Initialize) and runs work on it through
    /// Xamarin.Forms.
    /// </summary>
    public class ThreadHelperService : IThreadHelperService
    {
        public ThreadHelperService()
        {
            MainThreadId = -1;
        }

        public int MainThreadId { get; set; }

        public void Initialize(int mainThreadId)
        {
            MainThreadId = mainThreadId;
        }

        public bool IsOnMainThread()
        {
            return MainThreadId == Environment.CurrentManagedThreadId;
        }

        /// <summary>
        /// Runs at once when already on the UI thread, otherwise queues it there.
        /// </summary>
        public void RunOnMainThread(Action function)
        {
            if (IsOnMainThread())
                function();
            else
                Device.BeginInvokeOnMainThread(function);
        }
    }
}
