using LANLADOR.Foundation.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static LANLADOR.Foundation.Common.Logger;

namespace Gemini.Olts
{
    /// <summary>
    /// This class helps install packages
    /// to the gemini in desert. This installer
    /// class uses pipes available on the gemini
    /// to facilitate the transfer and install
    /// process. This means that the target
    /// pipe you are connected to may 
    /// differ depending on what it actually is
    /// on the Gemini.
    /// </summary>
    public class GeminiInstaller : IInstaller
    {
        private JSONProtocol _protocol;
        private IBase64 _encoder;
        /// <summary>
        /// The semaphore starts with one slot, so only one getVersion exchange is outstanding at a
        /// time; it is released when the reply or error arrives, or when no reply arrives in time.
        /// </summary>
        private SemaphoreSlim _semaphore;
        /// <summary>
        /// Milliseconds; used both for waiting on the semaphore and for the startInstall reply
        /// timer.
        /// </summary>
        private readonly int MSG_TIMEOUT = 5000;

        /// <summary>
        /// Creates a new instance of the
        /// Gemini Installer.
        /// </summary>
        /// <param name="pipe"> Pipe which can be used to control the install. </param>
        public GeminiInstaller(FoundationPipe pipe)
        {
            _protocol = new JSONProtocol(pipe);
            // Initial and maximum count of one makes this a mutual-exclusion lock that can be
            // released from a different thread than the one that took it.
            _semaphore = new SemaphoreSlim(1, 1); ;
        }

        /// <summary>
        /// Sets an encode to use for 
        /// converting values.
        /// </summary>
        /// <param name="encoder"> Encoder to use. </param>
        public void SetEncoder(IBase64 encoder)
        {
            _encoder = encoder;
        }

        /// <summary>
        /// Gets a list of compatible packages which
        /// may be installed to this device.
        /// 
        /// This method may throw exceptions asyncronously.
        /// </summary>
        /// <param name="listener"> Callback to report to once the answer is computed. </param>
        public void GetVersion(OnGetVersionCompleteListener listener)
        {
            // Runs on the thread pool so the caller is not blocked while waiting for the semaphore
            // or the reply.
            Task.Run(() =>
            {
                // If another getVersion is still waiting for its reply after the timeout, this
                // call fails with a TimeoutException instead of queuing.
                if (!_semaphore.Wait(MSG_TIMEOUT))
                {
                    listener.Invoke(null, new TimeoutException("Timed out waiting for semaphore"));
                    return;
                }
                // Pending requests are dropped before sending so a stale reply cannot be matched
                // to this command.
                _protocol.ClearRequests();
                var message = new Dictionary<string, string>();
                message.Add("command", "getVersion");
                var released = 0;
                PclTimer timer = new PclTimer(
                        (state) =>
                        {
                            if (Interlocked.Exchange(ref released, 1) == 0)
                            {
                                _semaphore.Release();
                                listener.Invoke(null, new TimeoutException("Failed to receive a response"));
                            }
                        },
                        null,
                        MSG_TIMEOUT);
                try
                {
                _protocol.WriteMessage(message, (result, exception) =>
                {
                    timer.Cancel();
                    if (Interlocked.Exchange(ref released, 1) != 0)
                    {
                        return;
                    }
                    // Released before any listener call so every path, including errors and parse
                    // failures, frees the slot for the next request.
                    _semaphore.Release();
                    if (exception != null)
                    {
                        listener.Invoke(null, exception);
                        return;
                    }

                    var res = CheckForError(result);
                    if(res != null)
                    {
                        listener.Invoke(null, res);
                        return;
                    }

                    if (!result.ContainsKey("count"))
                    {
                        listener.Invoke(null, new MissingRequiredFieldException("count"));
                        return;
                    }

                    var count = result["count"];
                    var num = 0;
                    try
                    {
                        // A non-numeric count is reported as a missing field, same as an absent
                        // one.
                        num = Int32.Parse(count);
                    }
                    catch (Exception e)
                    {
                        listener.Invoke(null, new MissingRequiredFieldException("count"));
                        return;
                    }

                    List<FoundationPackageInfo> versions = new List<FoundationPackageInfo>();
                    // Items are expected under keys item0 to item(count-1); a count of zero yields
                    // an empty list, not an error.
                    for(var i = 0; i < num; i++)
                    {
                        var pi = new FoundationPackageInfo();
                        // Builds keys like "item0", "item1".
                        var tag = $"{"item"}{i}";
                        if (result.ContainsKey(tag))
                        {
                            try
                            {
                                // An entry such as "A-B-C" gives Model A, Package B, Version C;
                                // fewer than three parts throws and the entry is skipped with a
                                // log line. The version keeps all after the second dash.
                                var values = result[tag].Split(new[] { '-' }, 3);
                                pi.Model = values[0];
                                pi.Package = values[1];
                                pi.Version = values[2];
                                versions.Add(pi);
                            }
                            catch(Exception e)
                            {
                                Logger.GetLogger().Log("Could not parse package name.");
                            }
                       
                           
                        }
                        else
                        {
                            Logger.GetLogger().Log("Failed to parse package");
                        }
                    }

                    // Entries that were missing or unparsable are left out, so the list may be
                    // shorter than count.
                    listener.Invoke(versions, null);
                });
                }
                catch (Exception e)
                {
                    timer.Cancel();
                    if (Interlocked.Exchange(ref released, 1) == 0)
                    {
                        _semaphore.Release();
                        listener.Invoke(null, e);
                    }
                }
            });
        }

        /// <summary>
        /// Starts the process of transferring a package
        /// to the Gemini device.  The next byte value
        /// to send is reported to the completion handler.
        /// 
        /// This method may throw exceptions asyncronously.
        /// </summary>
        /// <param name="package"> Package to install to the Gemini. </param>
        /// <param name="listener"> Listener to report to once the process is complete. </param>
        public void StartPackageTransfer(FoundationPackageInfo package, OnStartPackageTransferCompleteListener listener)
        {
            var message = new Dictionary<string, string>();
            message.Add("command", "startPackageTransfer");
            message.Add("version", package.Version);
            message.Add("packageName", package.Package);
            // Unlike getVersion this command is not guarded by the semaphore and does not clear
            // pending requests.
            _protocol.WriteMessage(message, (result, exception) =>
            {
                if (exception != null)
                {
                    listener.Invoke(null, 0, exception);
                    return;
                }

                var res = CheckForError(result);
                if(res != null)
                {
                    listener.Invoke(null, 0, res);
                    return;
                }

                // packageName must be present in the reply even though only nextByte is passed on.
                if (!result.ContainsKey("packageName"))
                {
                    listener.Invoke(null, 0, new MissingRequiredFieldException("packageName"));
                    return;
                }
                if (!result.ContainsKey("nextByte"))
                {
                    listener.Invoke(null, 0, new MissingRequiredFieldException("nextByte"));
                    return;
                }

                var next = 0;
                if (!Int32.TryParse(result["nextByte"], out next))
                {
                    listener.Invoke(null, 0, new MissingRequiredFieldException("nextByte"));
                    return;
                }
                // The listener gets both the raw nextByte text and its parsed integer.
                listener.Invoke(result["nextByte"], next, null);
                return;
            });
        }

        /// <summary>
        /// Once the following installation has began
        /// this method will continue the installation
        /// by transfering more data starting at the
        /// next byte value computed above.  These
        /// bytes should start from the byte value
        /// needed and send the following 512 bytes
        /// from the package.
        /// 
        /// After this method completes, the data from
        /// the previous package will need to be removed
        /// as the package file stored on the gemini
        /// is manipulated across calls.
        /// 
        /// This method may throw exception asyncronously.
        /// </summary>
        /// <param name="package"> Package to send data for. </param>
        /// <param name="data"> Data representing the next set of bytes. </param>
        /// <param name="listener"> Listener to report to once the process is complete. </param>
        public void ContinuePackageTransfer(FoundationPackageInfo package, byte[] data, OnContinuePackageTransferCompleteListener listener)
        {
            var message = new Dictionary<string, string>();
            message.Add("command", "continuePackageTransfer");
            message.Add("version", package.Version);
            message.Add("packageName", package.Package);
            // Package bytes travel base64-encoded in a string field; SetEncoder must be called
            // before this method.
            message.Add("data", _encoder.Encode(data));
            _protocol.WriteMessage(message, (result, exception) =>
            {
                if (exception != null)
                {
                    listener.Invoke(null, 0, exception);
                    return;
                }

                var res = CheckForError(result);
                if(res != null)
                {
                    listener.Invoke(null, 0, res);
                    return;
                }

                if (!result.ContainsKey("nextByte"))
                {
                    listener.Invoke(null, 0, new MissingRequiredFieldException("nextByte"));
                    return;
                }

                var next = 0;
                if (!Int32.TryParse(result["nextByte"], out next))
                {
                    listener.Invoke(null, 0, new MissingRequiredFieldException("nextByte"));
                    return;
                }
                // The device's reported nextByte tells the caller where the following chunk must
                // start.
                listener.Invoke(result["nextByte"], next, null);
            });
        }

        /// <summary>
        /// Querying pending installs is not supported
        /// by this installer.
        /// </summary>
        /// <param name="listener"> Callback to report to once completed. </param>
        public void GetPendingInstall(OnGetPendingInstallCompleteListener listener)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This method starts the install process
        /// for the gemini.  The success
        /// of this method means nothing since the
        /// command will cause the connection to reset
        /// causing this listener to be called.
        /// </summary>
        /// <param name="listener"> Callback to report to once completed. </param>
        public void StartInstall(OnStartInstallCompleteListener listener)
        {
            Task.Run(() =>
            {
                var message = new Dictionary<string, string>();
                message.Add("command", "startInstall");

                // Guards listenerNotified so that whichever of the timer or the reply fires first
                // notifies the listener, and the other does nothing.
                var syncLock = new Object();
                bool listenerNotified = false;

                // Fires once after MSG_TIMEOUT if no reply has arrived.
                PclTimer timer = new PclTimer(
                        (state) =>
                        {
                            lock (syncLock)
                            {
                                if (!listenerNotified)
                                {
                                    listenerNotified = true;
                                    OnStartInstallResult(listener, null, new TimeoutException("Failed to receive a response"));
                                }
                            }
                        },
                        null,
                        MSG_TIMEOUT);

                _protocol.WriteMessage(message, (result, e) =>
                {
                    // Cancelled before taking the lock so the timer does not fire after a reply;
                    // if it already fired, the flag still prevents a second notification.
                    timer.Cancel();
                    lock(syncLock)
                    {
                        if (!listenerNotified)
                        {
                            listenerNotified = true;
                            OnStartInstallResult(listener, result, e);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Maps the startInstall outcome onto the listener's success flag and exception.
        /// </summary>
        private void OnStartInstallResult(OnStartInstallCompleteListener listener, Dictionary<string, string> result, Exception e)
        {
            if (e != null)
            {
                var eof = false;

                // A timeout is treated as success, since the install command resets the connection
                // and often no reply arrives; other exceptions report failure.
                if (e is TimeoutException)
                {
                    eof = true;
                }

                //We may recieve an Unknown encoding or EOF error as this message causes
                //the connection to close and does occasionally
                //beat the remote socket read.  
                listener.Invoke(eof, e);
                return;
            }

            var res = CheckForError(result);
            if(res != null)
            {
                listener.Invoke(false, res);
                return;
            }

            listener.Invoke(true, null);
        }

        /// <summary>
        /// Returns null when the reply reports anything other than "Fail" in Results, otherwise an
        /// exception describing the device's error code.
        /// </summary>
        private Exception CheckForError(Dictionary<string, string> message)
        {
            if (!message.ContainsKey("Results"))
            {
                return new MissingRequiredFieldException("Results");
            }
            // Only the exact value "Fail" counts as failure; any other Results value is treated as
            // success.
            if (message["Results"] == "Fail")
            {
                if (!message.ContainsKey("ErrorCode"))
                {
                    return new MissingRequiredFieldException("ErrorCode");
                }

                // An unparsable ErrorCode is reported the same way as a missing one.
                var code = 0;
                if (!Int32.TryParse(message["ErrorCode"], out code))
                {
                    return new MissingRequiredFieldException("ErrorCode");
                }

                switch (code)
                {
                    case 1: return new MissingRequiredFieldException("Server reports that previous message was missing command field");

                    case 8: return new MissingRequiredFieldException("Server reports that the previous message was missing data field");

                    case 4: return new MissingRequiredFieldException("Server reports that the previous message was missing package name field");

                    case 5: return new MissingRequiredFieldException("Server reports that the previous message was missing version field");

                    case 6: return new CouldNotCreateFileException();

                    case 7: return new PackageStartException();

                    default: return new UnknownErrorException(String.Format("Installer reports a failure. Unknow error code: {0}", code));
                }
            }
            return null;
        }
    }
}
