/*
 * Builds protocol clients and stacks the decorators on them. GetErrorCodeClient wraps a default
 * client bound to the pipe in an ErrorCodePipeProtocolClient, whose error service scans ErrorCodes
 * at construction. GetLoggingClient wraps any client. The bulk client is bound only when a pipe is
 * given, so a null pipe leaves SetPipe to the caller.
 */
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Errors;


namespace LANLADOR.Foundation.Protocols
{

    public class PipeProtocolFactory
    {
        public static IPipeProtocolClient<Request, Response> GetDefaultClient<Request, Response>(IConverterService converter, FoundationPipe pipe)
        {
            var client = new PipeProtocolClient<Request, Response>(converter);
            // SetPipe throws for a null pipe here, unlike in the bulk variant.
            client.SetPipe(pipe);
            return client;
        }

        public static IPipeProtocolClient<Request, Response> GetErrorCodeClient<Request, Response, ErrorCodes>(IConverterService converter, FoundationPipe pipe)
        {
            var client = GetDefaultClient<Request, Response>(converter, pipe); 

            // Throws immediately if Response has no ErrorCode property or if ErrorCodes has
            // duplicate codes.
            var errorClient = new ErrorCodePipeProtocolClient<Request, Response, ErrorCodes>(new FoundationErrorService<ErrorCodes>());
            errorClient.SetProtocolClient(client);

            return errorClient;
        }

        public static IPipeProtocolClient<Request, Response> GetDefaultBulkClient<Request, Response>(IConverterService converter, FoundationPipe pipe)
        {
            var client = new BulkPipeProtocolClient<Request, Response>(converter);
            if (pipe != null)
            {
                client.SetPipe(pipe);
            }

            return client;
        }

        public static IPipeProtocolClient<Request, Response> GetLoggingClient<Request, Response>(IPipeProtocolClient<Request,Response> client, LoggingDelegate logger)
        {
            var client2 = new LoggingProtocolClient<Request, Response>(logger);
            client2.SetProtocolClient(client);
            return client2;
        }
    }
}
