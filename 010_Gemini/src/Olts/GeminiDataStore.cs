/*
 * Sends get, set and remove requests for a tag on a target as key-value messages over a
 * FoundationPipe, and routes the decoded replies to the caller's callbacks. The constructor
 * registers a receive handler on the pipe. Each request method then stores its success and error
 * callbacks in shared fields and writes the encoded message. When a reply carries a result, the
 * handler builds a text summary, invokes the matching callback and clears it. Only one callback
 * pair is held at a time, so a request made before the previous reply arrives replaces the earlier
 * pair.
 */
using LANLADOR.Foundation.Common;
using Gemini.Olts.Protocols;
using System;
using System.Collections.Generic;
using System.Linq;
using static LANLADOR.Foundation.Common.Logger;
using static LANLADOR.Foundation.Common.JSONFormatter;

namespace Gemini.Olts
{
    /// <summary>
    /// This class uses a foundation pipe to request data
    /// from the gemini.
    /// </summary>
    public class GeminiDataStore : IDataStore
    {
        private static readonly string TAG = "GeminiDataStore: ";
        
        /// <summary>
        /// Shared by all three request methods and the receive handler, and each request overwrites
        /// it.
        /// </summary>
        private event OnErrorDataStore mErrorEvent;
        private event OnSuccessDataStore mSuccessEvent;
        private FoundationPipe mPipe;


        public GeminiDataStore(FoundationPipe pipe)
        {
            mPipe = pipe;
            setupFilter();
        }

        private void setupFilter()
        {
            
            mPipe.SetOnDataReceived(new OnPipeDataReceivedListener((sourceAddress, sourcePort, data) =>
            {
                // Decodes the raw bytes with FromBytes into a string map. Replies without a RESULT
                // entry, or with a result other than FAIL or SUCCESS, are ignored.
                var message = FromBytes(data);
                if (message.ContainsKey(DataStoreProtocol.RESULT))
                {
                    if (message[DataStoreProtocol.RESULT] == DataStoreProtocol.FAIL)
                    {
                        var reason = "Failed";
                        if (message.ContainsKey(DataStoreProtocol.REASON))
                        {
                            // For example, a reason of busy gives the text "Failed, Reason: busy".
                            reason += $", Reason: {message[DataStoreProtocol.REASON]}";
                        }
                        if (mErrorEvent != null)
                        {
                            mErrorEvent.Invoke(reason);
                            // Cleared after use, so each stored callback fires at most once.
                            mErrorEvent = null;
                        }
                    }
                    else if (message[DataStoreProtocol.RESULT] == DataStoreProtocol.SUCCESS)
                    {
                        var success = "Success";
                        if (message.ContainsKey(DataStoreProtocol.REASON))
                        {
                            success += $", Reason: {message[DataStoreProtocol.REASON]}";
                        }
                        if (message.ContainsKey(DataStoreProtocol.VALUE))
                        {
                            // With reason ok and value 42, the summary reads "Success, Reason: ok,
                            // Value: 42".
                            success += $", Value: {message[DataStoreProtocol.VALUE]}";
                        }
                        if (mSuccessEvent != null)
                        {
                            mSuccessEvent.Invoke(success);
                            mSuccessEvent = null;
                        }

                    }
                }
            }));
        }

        public void getValue(string tag, string target, OnSuccessDataStore success, OnErrorDataStore error)
        {
            // Callbacks are stored before the message is written, so they are in place when the
            // reply is handled.
            mErrorEvent = error;
            mSuccessEvent = success;
            var message = new Dictionary<string, string>();
            message.Add(DataStoreProtocol.TARGET, target);
            message.Add(DataStoreProtocol.GET, tag);
            writeData(ToBytes(message));
        }

        public void setValue(string tag, string value, string target, OnSuccessDataStore success, OnErrorDataStore error)
        {
            mErrorEvent = error;
            mSuccessEvent = success;
            var message = new Dictionary<string, string>();
            message.Add(DataStoreProtocol.TARGET, target);
            message.Add(DataStoreProtocol.SET, tag);
            message.Add(DataStoreProtocol.VALUE, value);
            writeData(ToBytes(message));
        }

        public void remove(string tag, string target, OnSuccessDataStore success, OnErrorDataStore error)
        {
            mErrorEvent = error;
            mSuccessEvent = success;
            var message = new Dictionary<string, string>();
            message.Add(DataStoreProtocol.TARGET, target);
            message.Add(DataStoreProtocol.REMOVE, tag);
            writeData(ToBytes(message));
        }

        

        private void writeData(byte[] data)
        {
            try
            {
                mPipe.WriteData(data);
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, and neither stored callback is invoked
                // for this failure.
                GetLogger().Log($"{TAG}Failed to write data, stack trace:\n{e.StackTrace}");
            }
        }

        
    }
}
