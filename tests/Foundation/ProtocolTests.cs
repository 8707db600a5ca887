using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Errors;
using LANLADOR.Foundation.Protocols;
using Xunit;

namespace Gemini.Tests.Foundation
{
    /// <summary>L2: pipe protocols (request/response, error codes) and bulk transfer.</summary>
    public class ProtocolTests
    {
        [Fact]
        public async Task RequestGetsItsResponse()
        {
            var (a, b) = PairedDataLink.JoinRouters("10101", "10102");
            var server = new PipeProtocolServer<Question, Answer>(new JsonConverterService());
            server.SetPipe(b.CreateServicePipe(30));
            server.SetRequestListener(q => new ResponsePointer<Answer> { Response = new Answer { Text = q.Text + "!" } });

            var client = PipeProtocolFactory.GetDefaultClient<Question, Answer>(new JsonConverterService(), a.CreateClientPipe("10102", 30));
            var answer = await client.SendRequest(new Question { Text = "hi" }, CancellationToken.None, 5000);

            Assert.Equal("hi!", answer.Text);
        }

        [Fact]
        public async Task ErrorCodeInResponseBecomesTheMappedException()
        {
            var (a, b) = PairedDataLink.JoinRouters("10111", "10112");
            var server = new PipeProtocolServer<Question, CodedAnswer>(new JsonConverterService());
            server.SetPipe(b.CreateServicePipe(31));
            server.SetRequestListener(q => new ResponsePointer<CodedAnswer> { Response = new CodedAnswer { Error = q.Text == "bad" ? TestErrors.NotFound : TestErrors.Ok, Text = "fine" } });

            var client = PipeProtocolFactory.GetErrorCodeClient<Question, CodedAnswer, TestErrors>(new JsonConverterService(), a.CreateClientPipe("10112", 31));

            Assert.Equal("fine", await client.SendRequestForResponse<string>(new Question { Text = "good" }, CancellationToken.None, 5000));
            var error = await Assert.ThrowsAnyAsync<Exception>(() => client.SendRequestForResponse<string>(new Question { Text = "bad" }, CancellationToken.None, 5000));
            Assert.IsType<System.IO.FileNotFoundException>(error);
            Assert.Equal(TestErrors.NotFound, new FoundationErrorService<TestErrors>().GetErrorCode(new System.IO.FileNotFoundException()));
        }

        [Fact]
        public async Task BulkTransferLargerThanOnePacketArrivesWhole()
        {
            var (a, b) = PairedDataLink.JoinRouters("10121", "10122");
            var server = new BulkPipeProtocolServer<Blob, Blob>(new BsonConvertService());
            server.SetPipe(b.CreateServicePipe(32));
            server.SetRequestListener(blob => new ResponsePointer<Blob> { Response = new Blob { Data = blob.Data.Reverse().ToArray() } });

            var payload = Enumerable.Range(0, 30000).Select(i => (byte)(i * 7)).ToArray();
            var client = new BulkPipeProtocolClient<Blob, Blob>(new BsonConvertService()) { WindowSize = 2 };
            client.SetPipe(a.CreateClientPipe("10122", 32));
            var reply = await client.SendRequest(new Blob { Data = payload }, CancellationToken.None, 10000);

            Assert.Equal(payload.Reverse().ToArray(), reply.Data);
        }
    }

    public class TestErrors
    {
        public const int Ok = 0;

        [ErrorCodeException(typeof(System.IO.FileNotFoundException))]
        public int NotFoundCode = NotFound;

        public const int NotFound = 4;
    }

    public class Blob { public byte[] Data { get; set; } }

    public class CodedAnswer
    {
        [ErrorCode]
        public int Error { get; set; }

        public string Text { get; set; }
    }
}
