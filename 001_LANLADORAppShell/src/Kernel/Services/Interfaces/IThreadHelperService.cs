namespace LANLADOR.AppShell.Kernel.Services.Interfaces
{
    public interface IThreadHelperService
    {
        int MainThreadId { get; set; }
        /// <summary>
        /// Call this before IsOnMainThread so that a main thread id is recorded.
        /// </summary>
        void Initialize(int mainThreadId);
        bool IsOnMainThread(); // Confirm that the current thread is a main thread
        void RunOnMainThread(System.Action function);
    }
}
