/*
 * Hands out partial Android wake locks tagged with the package name and a caller-supplied purpose.
 * The constructor reads the PowerManager and package name once from the current context, so a
 * context must already be set when this service is built. Each request creates a new platform lock
 * and wraps it in a private class that serializes acquire and release on its own monitor and logs
 * each transition.
 */
using System;
using LANLADOR.AppShell.Services.Android;
using LANLADOR.AppShell.Services.Interfaces;

using Android.Content;
using Android.OS;

namespace LANLADOR.AppShell.Views.Android.Services {
    public class AndroidWakeLockService : IWakeLockService {
        private readonly PowerManager _powerManager;
        private readonly string _appName;
        private readonly ILogger _logger;

        public AndroidWakeLockService(IActiveContextService contextService, ILogger logger) {
            var currentContext = contextService.GetCurrentContext();
            _powerManager = (PowerManager)currentContext.GetSystemService(Context.PowerService);
            _appName = currentContext.PackageName;
            _logger = logger;
        }

        public IWakeLock RequestLock(string lockFunction) {
            if (lockFunction == null) { lockFunction = string.Empty; }

            // With a null or empty purpose the tag ends in a bare hyphen, e.g. package "a.b" gives
            // "a.b-".
            var lockTag = string.Format("{0}-{1}", _appName, lockFunction);
            // Partial keeps the CPU running while still letting the screen turn off.
            var lockObj = _powerManager.NewWakeLock(WakeLockFlags.Partial, lockTag);

            return new AndroidWakeLock(lockObj, lockTag, _logger);
        }

        public IDisposable RequestDisposableLock(string lockFunction) {
            var wakeLock = RequestLock(lockFunction);
            // Acquired with no timeout, so the lock stays held until the returned object is
            // disposed, which suits a using block.
            wakeLock.Acquire();
            return wakeLock;
        }

        private class AndroidWakeLock : IWakeLock, IDisposable {
            private readonly PowerManager.WakeLock _lock;
            private readonly string _lockTag;
            private readonly ILogger _logger;
            private readonly object _syncLock;

            public AndroidWakeLock(PowerManager.WakeLock wLock, string tag, ILogger logger) {
                _lock = wLock;
                _lockTag = tag;
                _logger = logger;
                _syncLock = new object();
            }

            /// <summary>
            /// Zero or negative means hold until released, and a positive value lets the platform
            /// drop the lock after that many milliseconds. A call while the lock is already held
            /// does nothing, so it cannot extend or shorten an earlier hold.
            /// </summary>
            public void Acquire(int timeout = 0) {
                lock (_syncLock) {
                    if (!IsHeld()) {
                        if (timeout > 0) {
                            _lock.Acquire(timeout);
                            _logger.Information(
                                $"WakeLock({_lockTag}) acquired for {timeout} ms", null, "Acquire");
                        }
                        else {
                            _lock.Acquire();
                            _logger.Information($"WakeLock({_lockTag}) acquired", null, "Acquire");
                        }
                    }
                }
            }

            public void Release() {
                lock (_syncLock) {
                    // IsHeld takes _syncLock again, which is fine because C# monitors are
                    // reentrant. The check makes repeated Release or Dispose calls harmless.
                    if (IsHeld()) {
                        _lock.Release();
                        _logger.Information($"WakeLock({_lockTag}) released", null, "Release");
                    }
                }
            }

            public bool IsHeld() {
                lock (_syncLock) {
                    return _lock.IsHeld;
                }
            }

            /// <summary>
            /// Disposing only releases the lock, so the object can be acquired again afterwards.
            /// </summary>
            public void Dispose() {
                Release();
            }
        }
    }
}
