// Stands in for Mono.Android's Android.OS.Looper: one main thread that runs posted work in order. The main
// thread also carries a SynchronizationContext that posts to it, so awaits started there continue there.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly object s_lock = new object();
        private static Looper s_main;

        [ThreadStatic]
        private static Looper t_current;

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private System.Threading.Thread _thread;

        private Looper()
        {
        }

        /// <summary>The main looper; started on its own thread, named "main", the first time it is asked for.</summary>
        public static Looper MainLooper
        {
            // In Android the main looper belongs to the process's main thread and exists before
            // app code runs. In this stub, the first access starts a new background thread named
            // main. The caller's own thread is therefore never the main thread, and the looper
            // does not keep the process alive.
            get
            {
                lock (s_lock)
                {
                    if (s_main == null)
                    {
                        var looper = new Looper();
                        var ready = new ManualResetEventSlim();
                        looper._thread = new System.Threading.Thread(() =>
                        {
                            looper.Attach();
                            ready.Set();
                            looper.Run();
                        });
                        looper._thread.Name = "main";
                        looper._thread.IsBackground = true;
                        looper._thread.Start();
                        ready.Wait();
                        s_main = looper;
                    }
                    return s_main;
                }
            }
        }

        public static Looper MyLooper()
        {
            return t_current;
        }

        public bool IsCurrentThread
        {
            get { return System.Threading.Thread.CurrentThread == _thread; }
        }

        internal void Enqueue(Action action)
        {
            _queue.Add(action);
        }

        private void Attach()
        {
            t_current = this;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
        }

        private void Run()
        {
            foreach (Action action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // An uncaught exception on the main thread ends an Android app; here it is reported and the loop goes on.
                    Console.Error.WriteLine("E/Looper: uncaught exception on the main thread: " + e);
                }
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _looper.Enqueue(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    _looper.Enqueue(() =>
                    {
                        try { d(state); }
                        catch (Exception e) { error = e; }
                        finally { done.Set(); }
                    });
                    done.Wait();
                    if (error != null)
                        throw error;
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
