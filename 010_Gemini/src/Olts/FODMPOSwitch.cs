/*
 * Drives a fibre MPO switch by exchanging key/value dictionaries with it through a JSONProtocol
 * built on the supplied pipe. GetChannel and SetChannel follow the same pattern: check arguments,
 * build a request, send it under a lock on the protocol, then block for up to one second until the
 * reply handler signals the shared AutoResetEvent. The reply handler uses IsError to decide
 * whether a reply is usable. Failures go to generateException, and the resulting exception is
 * reported through the error callback. Valid replies are parsed and passed to the caller's
 * callback.
 */
using System;
using LANLADOR.Foundation.Common;
using System.Threading;
using System.Collections.Generic;

namespace Gemini.Olts
{
    /// <summary>
    /// Custom Exception thrown by that MPO switch
    /// </summary>
    public class MPOException : Exception
    {
        /// <summary>
        /// Carries either the reason text sent by the switch or a note naming a reply field that
        /// was absent, as produced by generateException.
        /// </summary>
        public MPOException (string message) : base (message)
        {
        }
    }
    
    /// <summary>
    /// Implmeentation of the MPO switch instrument interface
    /// </summary>
    public class FODMPOSwitch : IMPOSwitch
    {

        
        /// <summary>
        /// Set by the reply handler to release the caller blocked in WaitOne; shared by both
        /// request methods, which is why they serialize on the protocol lock.
        /// </summary>
        AutoResetEvent _autoResetEvent;
        /// <summary>
        /// Sends requests and routes replies to handlers; it also serves as the lock object, so
        /// only one request is outstanding at a time.
        /// </summary>
        JSONProtocol _protocol;

        // for readability
        private readonly string COMMAND = "command";
        /// <summary>
        /// SET_CHANNEL, GET_CHANNEL and SUCCESS are values in the dictionaries; the other strings
        /// here are keys.
        /// </summary>
        private readonly string SET_CHANNEL = "setchannel";
        private readonly string GET_CHANNEL = "getchannel";
        private readonly string SUCCESS = "success";
        private readonly string REASON = "reason";
        private readonly string RESULT = "result";
        private readonly string VALUE = "value";


        /// <summary>
        /// Initializes a new instance of the <see cref="FODMPOSwitch"/> class.
        /// </summary>
        /// <param name="pipe">Pipe.</param>
        public FODMPOSwitch(FoundationPipe pipe)
        {
            if (pipe == null)
            {
                throw new ArgumentNullException("pipe");
            }
            _protocol = new JSONProtocol(pipe);
            _autoResetEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// Used to set the MPO Callback function (MUST COMPLY WITH API AS DEFINED)
        /// </summary>
        /// <param name="callback">Callback.</param>
        public void SetChannelChangedListener(OnChannelChangedListener callback)
        {

        }


        /// <summary>
        /// Fetches the current channel.
        /// </summary>
        /// <param name="callback">Callback.</param>
        /// <param name="error">Error.</param>
        public void GetChannel(OnChannelChangedListener callback, OnErrorListener error)
        {
            if (callback == null)
            {
                error(new ArgumentNullException("callback"));
                return;
            }

            if (error == null)
            {
                throw new ArgumentNullException("error");
            }

            Dictionary<string, string> request = new Dictionary<string, string>();
            request.Add(COMMAND, GET_CHANNEL);
            
            // Reset runs before the write so a signal left over from an earlier request cannot end
            // this wait at once. If no reply arrives within 1000 ms, pending requests are cleared
            // and neither callback is called by this method.
            lock (_protocol)
            {
                _autoResetEvent.Reset();
                _protocol.WriteMessage(request, (retMes, retError) => 
                    {
                        if (IsError(retMes))
                        {
                            error(generateException(retMes));
                            _autoResetEvent.Set();
                            return;
                        }
                        try
                        {
                            int channel = int.Parse(retMes[VALUE]);
                            callback(channel);
                        }
                        catch (FormatException ex)
                        {
                            error(ex);
                        }
                        finally
                        {
                            _autoResetEvent.Set();
                        }
                    });
                _autoResetEvent.WaitOne(1000);
                _protocol.ClearRequests();
            }
        }
            
        /// <summary>
        /// Sets the channel.
        /// </summary>
        /// <param name="channel">Channel.</param>
        /// <param name="callback">Callback.</param>
        /// <param name="error">Error.</param>
        public void SetChannel(int channel, OnChannelChangedListener callback, OnErrorListener error)
        {
            // Valid channels run from 1 to MpoHelperUtility.FIBERSINMPO inclusive, so 0 is
            // rejected and reported through error without sending anything.
            if (channel < 1  || channel > MpoHelperUtility.FIBERSINMPO) 
            {
            
                error(new ArgumentException("channel is not valid", "channel"));
                return;
            }
            if (callback == null)
            {
                error(new ArgumentNullException("callback"));
                return;
            }

            if (error == null)
            {
                throw new ArgumentNullException("error");
            }
            
            Dictionary<string, string> request = new Dictionary<string, string>();
            request.Add(COMMAND, SET_CHANNEL);
            request.Add(VALUE, channel.ToString());

            Logger.GetLogger().Log(
                string.Format("[FODMPOSwitch::SetChannel] Setting channel to: {0}", channel));

            bool success;
            lock (_protocol)
            {
                _autoResetEvent.Reset();
                _protocol.WriteMessage(request, (retMes, retError) => 
                    {
                        if (IsError(retMes))
                        {
                            error(generateException(retMes));
                            _autoResetEvent.Set();
                            return;
                        }

                        try
                        {
                            int toReturn = int.Parse(retMes[VALUE]);
                            callback(toReturn);
                        }
                        catch (FormatException ex)
                        {
                            error(ex);
                        }
                        finally
                        {
                            _autoResetEvent.Set();
                        }
                    });

                // WaitOne returns false when the 1000 ms wait expires, and that result decides the
                // fallback below.
                success = _autoResetEvent.WaitOne(1000);
                _protocol.ClearRequests();
            }

            // no reply from the switch in time: report the requested channel as set
            if (!success) {
                callback(channel);
            }

        }

        /// <summary>
        /// Builds an exception but does not throw it. For a reply {result: "fail", reason: "busy"},
        /// it returns MPOException("busy"). If the reply lacks result or reason, it returns an
        /// MPOException naming the first missing field.
        /// </summary>
        private Exception generateException(Dictionary<string, string> message)
        {
            if (message == null)
            {
                return new ArgumentNullException("message");
            }
            if (!message.ContainsKey(RESULT))
            {
                return new MPOException(string.Format("message is missing required field {0}", RESULT));
            }
            if (!message.ContainsKey(REASON))
            {
                return new MPOException(string.Format("message is missing required field {0}", REASON));
            }
            
            return new MPOException(message[REASON]);
        }

        /// <summary>
        /// A reply counts as usable only if it is non-null, its result equals "success" and it has
        /// a value. A successful reply without a value is therefore still routed to
        /// generateException.
        /// </summary>
        private bool IsError(Dictionary<string, string> message)
        {
            return ((message == null) ||
                    !message.ContainsKey(RESULT) ||
                    (message[RESULT] != SUCCESS) ||
                    !message.ContainsKey(VALUE));
        }

        /// <summary>
        /// Answers synchronously with constant strings and today's date, without sending anything
        /// to the switch.
        /// </summary>
        public void GetDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            callback(new DeviceInformation("", "", "", DateTime.Today, "FODMPOSwitch", "0.0.0.1", "UNKNOWN", "UNKNOWN"));
        }
    }

}
