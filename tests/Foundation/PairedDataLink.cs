/*
 * Joins two in-process FoundationDataLink ends for tests. Create cross-links a pair. Bytes written
 * on one end are copied and queued at the other end until that end's Start replays them. After
 * that, each write is chained onto the writer's delivery task, so the other end's received
 * listener runs on the thread pool in write order. JoinRouters builds two routers on such a pair
 * and waits until each has learned the other's address.
 */
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;

namespace Gemini.Tests.Foundation
{
    /// <summary>
    /// Two in-process data link ends: what one end writes, the other receives on the thread pool, in the order written,
    /// as a socket's reader thread hands them on.
    /// </summary>
    public class PairedDataLink : FoundationDataLink
    {
        /// <summary>
        /// Set by the router before Start; both the replay in Start and every chained delivery call
        /// it.
        /// </summary>
        private OnDataReceivedListener _received;
        private OnDataLinkClosedListener _closed;
        /// <summary>
        /// The opposite end; each write goes to that end's listener.
        /// </summary>
        private PairedDataLink _other;
        /// <summary>
        /// Holds writes that arrive before Start; a null list marks this end as started.
        /// </summary>
        private System.Collections.Generic.List<byte[]> _pending = new System.Collections.Generic.List<byte[]>();
        /// <summary>
        /// Tail of this end's outgoing deliveries; each write continues from it, which keeps
        /// deliveries in order.
        /// </summary>
        private Task _delivered = Task.CompletedTask;

        public static (PairedDataLink, PairedDataLink) Create()
        {
            var a = new PairedDataLink();
            var b = new PairedDataLink();
            a._other = b;
            b._other = a;
            return (a, b);
        }

        public override void SetOnDataReceivedListener(OnDataReceivedListener received) { _received = received; }

        public override void SetOnDataLinkClosedListener(OnDataLinkClosedListener listener) { _closed = listener; }

        public override void WriteData(byte[] data)
        {
            // The copy keeps later changes to the caller's buffer out of data that has not been
            // delivered yet.
            var copy = (byte[])data.Clone();
            var other = _other;
            // Start locks the same receiving object, so a write lands either in the list Start
            // replays or, once the list is null, in the delivery chain, and is never lost between
            // the two.
            lock (other)
            {
                if (other._pending != null) { other._pending.Add(copy); return; }
            }
            // ContinueWith without options also runs after a faulted step, so a listener that
            // throws does not stop the writes queued behind it.
            lock (this) _delivered = _delivered.ContinueWith(t => other._received(copy), TaskScheduler.Default);
        }

        public override void Start()
        {
            lock (this)
            {
                // Replays the queued writes synchronously and in order before later writes can use
                // the chain.
                foreach (var data in _pending) _received(data);
                _pending = null;
            }
        }

        /// <summary>
        /// Raises only this end's closed listener; the opposite end is not told.
        /// </summary>
        public override void Stop() { _closed?.Invoke(); }

        /// <summary>Joins two routers named a and b and waits until each sees the other's address.</summary>
        public static (FoundationRouter, FoundationRouter) JoinRouters(string a, string b)
        {
            // Each completes when that router reports the other's address; TrySetResult lets
            // repeated reports pass quietly.
            var seenA = new TaskCompletionSource<bool>();
            var seenB = new TaskCompletionSource<bool>();
            var routerA = new FoundationRouter(a);
            var routerB = new FoundationRouter(b);
            // The listeners are set before Initialize and AddDataLink so that an address announced
            // early is not missed.
            routerA.SetAddressAddedListener(addr => { if (addr == b) seenB.TrySetResult(true); });
            routerB.SetAddressAddedListener(addr => { if (addr == a) seenA.TrySetResult(true); });
            routerA.Initialize();
            routerB.Initialize();
            var (linkA, linkB) = Create();
            routerA.AddDataLink(linkA);
            routerB.AddDataLink(linkB);
            // Waits at most 5000 ms for both addresses and then returns the routers.
            Task.WaitAll(new Task[] { seenA.Task, seenB.Task }, 5000);
            return (routerA, routerB);
        }
    }
}
