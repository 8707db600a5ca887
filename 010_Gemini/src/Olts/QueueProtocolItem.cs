/*
 * Holds one request together with its listener, timeout and retry count, the same arguments that
 * DirectGeminiProtocol's timed SendRequest takes. All four values are fixed at construction.
 */
#region using

using System;

#endregion

namespace Gemini.Olts
{
    public class QueueProtocolItem
    {
        public GeminiRequest Request { get; private set; }
        public OnGeminiRequestCompleteListener Listener { get; private set; }
        public Int32 Timeout { get; private set; }
        public int Retries { get; private set; }

        public QueueProtocolItem(GeminiRequest request, OnGeminiRequestCompleteListener listener, Int32 timeout,
                                 int retries)
        {
            Request = request;
            Listener = listener;
            Timeout = timeout;
            Retries = retries;
        }
    }
}
