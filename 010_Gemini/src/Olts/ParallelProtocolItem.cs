/*
 * Holds the bookkeeping for one pending request in ParallelGeminiProtocol, plus two exception
 * types that have only a parameterless constructor.
 */
using System;

namespace Gemini.Olts
{
	class ParallelProtocolItem
    {
        public QueueProtocolItem ProtocolItem { get; set; }

        public PclTimer TimeoutTimer { get; set; }

        public DateTime Start { get; set; }
    }

    public class RemoteSelfReferenceOldException : Exception
    {
        public RemoteSelfReferenceOldException() { }
    }

    public class RemoteSelfReferenceNotFoundException : Exception
    {
        public RemoteSelfReferenceNotFoundException() { }
    }
}
