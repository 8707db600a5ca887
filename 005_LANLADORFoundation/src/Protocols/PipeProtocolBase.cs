/*
 * Base class for protocol endpoints bound to a pipe. SetPipe swaps the pipe under a lock,
 * detaching both listeners from the old pipe before attaching the subclass's OnDataReceived and
 * OnErrorReceived to the new one. Subclasses supply those two callbacks and share _pipe and _lock.
 */
using System;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Errors;

namespace LANLADOR.Foundation.Protocols
{
    public abstract class PipeProtocolBase <Request, Response>
    {
        protected FoundationPipe _pipe;
        protected readonly object _lock = new object();

        public void SetPipe(FoundationPipe pipe)
        {
            // A null pipe is rejected before any state changes, so the old pipe stays bound.
            if (pipe == null)
            {
                throw new NullReferenceException();
            }

            lock (_lock)
            {
                if (_pipe != null)
                {
                    UnBindPipe(_pipe);
                }

                _pipe = pipe;

                BindPipe(_pipe);
            }

        }

        public FoundationPipe GetPipe()
        {
            return _pipe;
        }

        private void UnBindPipe(FoundationPipe pipe)
        {
            // Clearing the listeners stops the replaced pipe from calling back into this object.
            pipe.SetOnDataReceived(null);
            pipe.SetOnErrorReceived(null);
        }

        private void BindPipe(FoundationPipe pipe)
        {
            pipe.SetOnDataReceived(new OnPipeDataReceivedListener(OnDataReceived));
            pipe.SetOnErrorReceived(new OnPipeErrorReceivedListener(OnErrorReceived));
        }

        abstract protected void OnErrorReceived(string address, int port, byte[] data);

        abstract protected void OnDataReceived(string address, int port, byte[] data);
    }
}
