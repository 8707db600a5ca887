/*
 * Answers requests arriving on the pipe. Each incoming packet is decoded as a Request and passed
 * to the listener, and the Response the listener returns is serialized and written back to the
 * sender's address and port. Error data from the pipe is ignored.
 */
using System;
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Common;

namespace LANLADOR.Foundation.Protocols
{
    public class PipeProtocolServer <Request, Response> : PipeProtocolBase <Request, Response>, IPipeProtocolServer<Request,Response>
    {
        private IConverterService _converter;
        private  OnRequestReceived<Response, Request> _requestListener; 

        public PipeProtocolServer(IConverterService converter)
        {
            _converter = converter;
        }
        public void SetRequestListener(OnRequestReceived<Response, Request> listener)
        {
            _requestListener = listener;
        }

        protected override void OnDataReceived(string address, int port, byte[] data)
        {
            // Decoding happens outside the try block, so a request that cannot be decoded throws
            // on the pipe's callback.
            var request = _converter.FromBytes<Request>(data);
            Response response = default(Response);

            bool success = false;
           
            // A listener exception, or a listener that was never set, is logged and no reply is
            // written, so nothing reaches the client for that request.
            try
            {
                response = _requestListener(request).Response;
                success = true;
            }
            catch (Exception e)
            { 
                Logger.GetLogger().Error("Error: Could not process request. {0}", e);
            }

            if (!success)
            {
                return;
            }

            var bytes = _converter.ToBytes(response);
            _pipe.WriteData(bytes, 0, bytes.Length , address, port);
        }

        protected override void OnErrorReceived(string address, int port, byte[] data)
        {
        }
    }
}
