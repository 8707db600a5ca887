/*
 * Exercises two or three FoundationRouters joined by PairedDataLink. The tests cover pipe round
 * trips, event delivery by regex, messenger request and reply both across one link and through a
 * middle router, and interface discovery. A last test checks, on a single unlinked router, the
 * exceptions for bad addresses, bad ports, a port already taken and oversized writes. Every linked
 * test waits on a TaskCompletionSource with a 5-second limit, so a lost message fails the test
 * instead of hanging it.
 */
using System.Text;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using Xunit;

namespace Gemini.Tests.Foundation
{
    /// <summary>Routing, pipes, events, messenger and discovery between two nodes over a data link.</summary>
    public class RoutingTests
    {
        [Fact]
        public async Task PipeMessageCrossesTheLinkAndTheReplyComesBack()
        {
            var (a, b) = PairedDataLink.JoinRouters("10001", "10002");
            var service = b.CreateServicePipe(20);
            // The service replies to the address and port that each datagram came from, which is
            // how the reply finds the client pipe.
            service.SetOnDataReceived((addr, port, data) => service.WriteData(Encoding.UTF8.GetBytes("pong"), 0, 4, addr, port));

            var reply = new TaskCompletionSource<string>();
            var client = a.CreateClientPipe("10002", 20);
            // The address handed to the client is the replying node's, so the expected text is
            // "10002:pong".
            client.SetOnDataReceived((addr, port, data) => reply.TrySetResult(addr + ":" + Encoding.UTF8.GetString(data)));
            client.WriteData(Encoding.UTF8.GetBytes("ping"));

            Assert.Equal("10002:pong", await reply.Task.WaitAsync(System.TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public async Task EventReachesTheListenerWhoseRegexMatches()
        {
            var (a, b) = PairedDataLink.JoinRouters("10011", "10012");
            var received = new TaskCompletionSource<string>();
            var listener = b.CreateServicePipe(500);
            // This pattern does not match "test.event.hello"; if it did, "wrong" could complete
            // the source first and fail the assertion.
            listener.AddFoundationEventListener("test\\.other\\..*", (id, src, port, data) => received.TrySetResult("wrong"));
            listener.AddFoundationEventListener("test\\.event\\..*", (id, src, port, data) => received.TrySetResult(id + "=" + Encoding.UTF8.GetString(data)));

            // The sender needs its own pipe on port 500 for the write; with destination "*", the
            // event still reaches node b.
            a.CreateServicePipe(500).WriteEvent("*", "test.event.hello", Encoding.UTF8.GetBytes("world"));

            Assert.Equal("test.event.hello=world", await received.Task.WaitAsync(System.TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public async Task MessengerRequestGetsTheResponderAnswer()
        {
            var (a, b) = PairedDataLink.JoinRouters("10021", "10022");
            var converter = new JsonConverterService();
            var responder = new FoundationMessenger(b.CreateServicePipe(500), converter);
            // The responder is registered under this test instance for the Question-to-Answer
            // pair; its reply is the upper-cased text.
            responder.Register<Question, Answer>(this, q => new Answer { Text = q.Text.ToUpperInvariant() });

            var asker = new FoundationMessenger(a.CreateServicePipe(500), converter);
            var answer = await asker.Send<Question, Answer>(new Question { Text = "olts" }, 5000);

            Assert.Equal("OLTS", answer.Text);
            // A second registration of the same pair on the same messenger throws.
            Assert.Throws<AlreadyRegisteredException>(() => responder.Register<Question, Answer>(this, q => null));
        }

        [Fact]
        public async Task MessengerRequestReachesAResponderTwoRoutersAway()
        {
            var (a, b) = PairedDataLink.JoinRouters("10051", "10052");
            // Router c joins only through b, giving a chain a–b–c.
            var c = new FoundationRouter("10053");
            var seenC = new TaskCompletionSource<bool>();
            var seenA = new TaskCompletionSource<bool>();
            // The listeners are set before c initializes and links, so the point at which a learns
            // 10053 and c learns 10051 across b is not missed.
            a.SetAddressAddedListener(addr => { if (addr == "10053") seenC.TrySetResult(true); });
            c.SetAddressAddedListener(addr => { if (addr == "10051") seenA.TrySetResult(true); });
            c.Initialize();
            var (linkB, linkC) = PairedDataLink.Create();
            b.AddDataLink(linkB);
            c.AddDataLink(linkC);
            Task.WaitAll(new Task[] { seenA.Task, seenC.Task }, 5000);

            var converter = new JsonConverterService();
            var responder = new FoundationMessenger(c.CreateServicePipe(500), converter);
            responder.Register<Question, Answer>(this, q => new Answer { Text = q.Text.ToUpperInvariant() });

            var asker = new FoundationMessenger(a.CreateServicePipe(500), converter);
            var answer = await asker.Send<Question, Answer>(new Question { Text = "mpo" }, 5000);

            // The null-conditional lets a missing answer fail as an inequality rather than as a
            // NullReferenceException.
            Assert.Equal("MPO", answer?.Text);
        }

        [Fact]
        public async Task DiscoveryFindsAnInterfaceRegisteredOnTheOtherNode()
        {
            var (a, b) = PairedDataLink.JoinRouters("10031", "10032");
            var device = new FoundationDiscoverPolicy(b.CreateServicePipe(100), "10032");
            // Publishes the interface "IOLTS" at port 20 of node 10032.
            device.AddLocalInterface("IOLTS", 20, "olts");

            var app = new FoundationDiscoverPolicy(a.CreateServicePipe(100), "10031");
            var found = new TaskCompletionSource<string>();
            // Only notifications with created true complete the task; the expected text is the
            // announcing node and port, "10032:20".
            app.AddOnInterfaceNotification("IOLTS", (id, address, port, created) => { if (created) found.TrySetResult(address + ":" + port); });
            // Asks for announcements instead of waiting for one to arrive unprompted.
            app.RequestDiscoveryUpdate();

            Assert.Equal("10032:20", await found.Task.WaitAsync(System.TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void PipesRejectBadAddressesPortsAndOversizedWrites()
        {
            var router = new FoundationRouter("10041");
            router.Initialize();
            // "a:b" is rejected as an address and -1 as a port before any traffic is sent.
            Assert.Throws<InvalidFoundationAddressException>(() => router.CreateClientPipe("a:b", 1));
            Assert.Throws<InvalidFoundationPortException>(() => router.CreateClientPipe("10042", -1));
            router.CreateServicePipe(7);
            // A second service pipe on port 7 of the same router throws.
            Assert.Throws<PortInUseException>(() => router.CreateServicePipe(7));
            // 10000 bytes exceed the maximum packet size; the write throws even though node 10042
            // is unreachable.
            Assert.Throws<FoundationMaxSizePacketSizeExceed>(() => router.CreateClientPipe("10042", 1).WriteData(new byte[10000]));
        }
    }

    public class Question { public string Text { get; set; } }

    public class Answer { public string Text { get; set; } }
}
