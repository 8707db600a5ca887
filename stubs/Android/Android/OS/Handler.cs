// Stands in for Mono.Android's Android.OS.Handler: messages and posted work run on the handler's looper thread.
using System;

namespace Android.OS
{
    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        /// <summary>Binds to the calling thread's looper, or to the main looper when the thread has none.</summary>
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            _looper = looper ?? throw new ArgumentNullException(nameof(looper));
        }

        public Looper Looper
        {
            get { return _looper; }
        }

        public virtual void HandleMessage(Message msg)
        {
        }

        public bool Post(Action action)
        {
            _looper.Enqueue(action);
            return true;
        }

        public bool SendMessage(Message msg)
        {
            msg.Target = this;
            _looper.Enqueue(() => HandleMessage(msg));
            return true;
        }
    }
}
