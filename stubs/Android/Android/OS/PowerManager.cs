// Stands in for Mono.Android's Android.OS.PowerManager: wake locks that are held and released; each change is
// printed on the host's screen.
using System;
using Android.App;
using Android.Content;

namespace Android.OS
{
    public sealed class PowerManager : Java.Lang.Object
    {
        internal static readonly PowerManager Instance = new PowerManager();

        private PowerManager()
        {
        }

        public static PowerManager FromContext(Context context)
        {
            return (PowerManager)context.GetSystemService(Context.PowerService);
        }

        /// <summary>
        /// This is always true in this stub. On Android it reports whether the device is
        /// interactive, so code here never sees the screen off.
        /// </summary>
        public bool IsInteractive
        {
            get { return true; }
        }

        public bool IsScreenOn
        {
            get { return IsInteractive; }
        }

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
        {
            return new WakeLock(levelAndFlags, tag);
        }

        public sealed class WakeLock : Java.Lang.Object
        {
            private readonly WakeLockFlags _flags;
            private readonly string _tag;
            private int _count;
            private System.Threading.Timer _timeout;

            internal WakeLock(WakeLockFlags flags, string tag)
            {
                _flags = flags;
                _tag = tag;
            }

            public bool IsHeld
            {
                get { lock (this) return _count > 0; }
            }

            public void Acquire()
            {
                lock (this)
                    _count++;
                Print("acquired");
            }

            /// <summary>Held until released, or until the timeout passes.</summary>
            public void Acquire(long timeout)
            {
                Acquire();
                _timeout = new System.Threading.Timer(_ => { if (IsHeld) Release(); }, null, timeout, System.Threading.Timeout.Infinite);
            }

            public void Release()
            {
                lock (this)
                {
                    if (_count == 0)
                        throw new Java.Lang.RuntimeException("WakeLock under-locked " + _tag);
                    _count--;
                }
                Print("released");
            }

            private void Print(string what)
            {
                string line = "wakelock: " + _tag + " (" + _flags + ") " + what;
                if (ActivityThread.Current != null)
                    ActivityThread.Current.Print(line);
                else
                    Console.WriteLine(line);
            }
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
        ScreenDim = 6,
        ScreenBright = 10,
        Full = 26,
        AcquireCausesWakeup = 0x10000000,
        OnAfterRelease = 0x20000000,
    }
}
