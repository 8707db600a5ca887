/*
 * Wraps callback-based IInstaller package transfers in tasks, so callers can await each step. Each
 * call creates its own TaskCompletionSource, and the installer's callback either faults that task
 * with the reported exception or completes it with the reported nextByte value.
 */
using System;

using System.Threading.Tasks;
using LANLADOR.Foundation.Common;

namespace Gemini.Olts
{
    /// <summary>
    /// Describes one package to transfer: model, package name, version, payload bytes and two
    /// untyped tags.
    /// </summary>
    public class FoundationPackageInfo
    {
        public string Model { get; set; }
        public string Package { get; set; }
        public string Version { get; set; }
        public object Tag { get; set; }
        public object CloudTag { get; set; }
        public byte[] Data { get; set; }
    }

    public class SyncGeminiInstaller
    {
        IInstaller _installer;

        public SyncGeminiInstaller (IInstaller installer)
        {
            _installer = installer;
        }

        /// <summary>
        /// The task completes with nextByte from the installer callback, or faults with its
        /// exception; the packageName argument is not used.
        /// </summary>
        public Task<int> StartPackageTransfer (FoundationPackageInfo package) {
            var taskComplete = new TaskCompletionSource<int> ();

            _installer.StartPackageTransfer (package, (string packageName, int nextByte, Exception exception) => {
                if (exception != null) {
                    taskComplete.SetException (exception);
                    return;
                }

                taskComplete.SetResult (nextByte);
            });

            return taskComplete.Task;
        }

        /// <summary>
        /// Same task wrapping as StartPackageTransfer, for passing a further block of data for the
        /// given package.
        /// </summary>
        public Task<int> ContinuePackageTransfer (FoundationPackageInfo package, byte [] data) {
            var taskComplete = new TaskCompletionSource<int> ();

            _installer.ContinuePackageTransfer(package, data, (string packageName, int nextByte, Exception exception) => {
                if (exception != null) {
                    taskComplete.SetException (exception);
                    return;
                }

                taskComplete.SetResult (nextByte);
            });

            return taskComplete.Task;
        }
    }
}
