/*
 * Runs the Foundation pipe protocols between two routers joined over PairedDataLink. A service
 * pipe on one node answers each request through PipeProtocolServer. A client pipe from the other
 * node sends requests through the factory's default client or its error-code client. The
 * error-code client turns a nonzero [ErrorCode] value into the exception that TestErrors maps to
 * that code.
 */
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
    /// <summary>Pipe protocols (request/response, error codes); bulk transfer runs in RoguePlatform.FileStorageTests.</summary>
    public class ProtocolTests
    {
        [Fact]
        public async Task RequestGetsItsResponse()
        {
            var (a, b) = PairedDataLink.JoinRouters("10101", "10102");
            var server = new PipeProtocolServer<Question, Answer>(new JsonConverterService());
            server.SetPipe(b.CreateServicePipe(30));
            // The reply depends on the request, so the assertion shows that this request's own
            // answer came back: "hi" becomes "hi!".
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
            // "bad" gets code 4 (NotFound); any other text gets 0 (Ok) together with the text
            // "fine".
            server.SetRequestListener(q => new ResponsePointer<CodedAnswer> { Response = new CodedAnswer { Error = q.Text == "bad" ? TestErrors.NotFound : TestErrors.Ok, Text = "fine" } });

            var client = PipeProtocolFactory.GetErrorCodeClient<Question, CodedAnswer, TestErrors>(new JsonConverterService(), a.CreateClientPipe("10112", 31));

            // With code 0, the call returns the answer's text, "fine", as the assertion expects.
            Assert.Equal("fine", await client.SendRequestForResponse<string>(new Question { Text = "good" }, CancellationToken.None, 5000));
            var error = await Assert.ThrowsAnyAsync<Exception>(() => client.SendRequestForResponse<string>(new Question { Text = "bad" }, CancellationToken.None, 5000));
            // The exact type is asserted because code 4 is tied to FileNotFoundException by the
            // attribute on TestErrors.
            Assert.IsType<System.IO.FileNotFoundException>(error);
            // The mapping also runs the other way, from an exception back to its code.
            Assert.Equal(TestErrors.NotFound, new FoundationErrorService<TestErrors>().GetErrorCode(new System.IO.FileNotFoundException()));
        }
    }

    public class TestErrors
    {
        public const int Ok = 0;

        /// <summary>
        /// The attribute ties FileNotFoundException to this field's value, 4, in both directions,
        /// as the test above asserts.
        /// </summary>
        [ErrorCodeException(typeof(System.IO.FileNotFoundException))]
        public int NotFoundCode = NotFound;

        public const int NotFound = 4;
    }

    public class CodedAnswer
    {
        /// <summary>
        /// Marks the property the error-code client reads as the result code.
        /// </summary>
        [ErrorCode]
        public int Error { get; set; }

        public string Text { get; set; }
    }
}
