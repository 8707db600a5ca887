// Stands in for Mono.Android's Android.OS.FileObserver: watches a file or folder with the kernel's inotify, as
// Android's does (the event masks are inotify's), and calls OnEvent on its own background thread. A path that
// can't be watched (not there) gives no events, as on Android.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Android.OS
{
    [Flags]
    public enum FileObserverEvents
    {
        Access = 0x1,
        Modify = 0x2,
        Attrib = 0x4,
        CloseWrite = 0x8,
        CloseNowrite = 0x10,
        Open = 0x20,
        MovedFrom = 0x40,
        MovedTo = 0x80,
        Create = 0x100,
        Delete = 0x200,
        DeleteSelf = 0x400,
        MoveSelf = 0x800,
        AllEvents = 0xfff,
    }

    /// <summary>
    /// Android's FileObserver stops watching when it is finalized, but this stub has no finalizer.
    /// An observer dropped while watching keeps its reader thread and descriptor.
    /// </summary>
    public abstract class FileObserver : Java.Lang.Object
    {
        private const uint InIgnored = 0x8000;
        private const int InCloexec = 0x80000;
        private const int Eintr = 4;

        private readonly string _path;
        private readonly FileObserverEvents _mask;
        private readonly object _lock = new object();
        private int _fd = -1;
        private int _wd = -1;

        protected FileObserver(string path, FileObserverEvents mask)
        {
            _path = path;
            _mask = mask;
        }

        public abstract void OnEvent(FileObserverEvents e, string path);

        public void StartWatching()
        {
            lock (_lock)
            {
                if (_fd >= 0)
                    return;
                int fd = inotify_init1(InCloexec);
                if (fd < 0)
                    return;
                int wd = inotify_add_watch(fd, _path, (uint)_mask);
                if (wd < 0)
                {
                    close(fd);
                    return;
                }
                _fd = fd;
                _wd = wd;
                // Each observer here gets its own reader thread and inotify descriptor. Android
                // shares one thread and one descriptor among all observers.
                new Thread(() => Read(fd)) { IsBackground = true, Name = "FileObserver" }.Start();
            }
        }

        /// <summary>Removing the watch ends the reader (inotify tells it IN_IGNORED), which closes the descriptor.</summary>
        public void StopWatching()
        {
            lock (_lock)
            {
                if (_fd < 0)
                    return;
                inotify_rm_watch(_fd, _wd);
                _fd = -1;
                _wd = -1;
            }
        }

        /// <summary>Each event (struct inotify_event: wd, mask, cookie, len, name) goes to OnEvent with its mask and the name under the folder.</summary>
        private void Read(int fd)
        {
            var buffer = new byte[4096];
            bool ignored = false;
            while (!ignored)
            {
                long count = read(fd, buffer, buffer.Length);
                if (count < 0 && Marshal.GetLastPInvokeError() == Eintr)
                    continue;
                if (count <= 0)
                    break;
                for (int offset = 0; offset < count;)
                {
                    uint mask = BitConverter.ToUInt32(buffer, offset + 4);
                    int length = BitConverter.ToInt32(buffer, offset + 12);
                    string name = length == 0 ? null : Encoding.UTF8.GetString(buffer, offset + 16, length).TrimEnd('\0');
                    offset += 16 + length;
                    if ((mask & InIgnored) != 0)
                    {
                        ignored = true;
                        continue;
                    }
                    try
                    {
                        OnEvent((FileObserverEvents)mask, name);
                    }
                    catch (Exception e)
                    {
                        Android.Util.Log.Error("FileObserver", "Unhandled exception in FileObserver " + this + ": " + e);
                    }
                }
            }
            close(fd);
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int inotify_init1(int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int inotify_add_watch(int fd, string pathname, uint mask);

        [DllImport("libc", SetLastError = true)]
        private static extern int inotify_rm_watch(int fd, int wd);

        [DllImport("libc", SetLastError = true)]
        private static extern nint read(int fd, byte[] buffer, nint count);

        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);
    }
}
