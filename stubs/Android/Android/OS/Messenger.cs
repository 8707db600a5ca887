// Stands in for Mono.Android's Android.OS.Messenger: sends messages to a handler, also through the binder a service hands its clients.
using System;

namespace Android.OS
{
    public sealed class Messenger : Java.Lang.Object
    {
        private readonly Handler _target;
        private readonly MessengerBinder _binder;

        public Messenger(Handler target)
        {
            _target = target;
            _binder = new MessengerBinder(this);
        }

        /// <summary>The messenger a bound client reaches through the service's binder.</summary>
        public Messenger(IBinder target)
        {
            var binder = target as MessengerBinder;
            if (binder == null)
            {
                throw new ArgumentException("The binder does not belong to a Messenger.", nameof(target));
            }
            _target = binder.Owner._target;
            _binder = binder;
        }

        public IBinder Binder
        {
            get { return _binder; }
        }

        public void Send(Message message)
        {
            if (_target == null)
            {
                throw new RemoteException("The target handler is gone.");
            }
            _target.SendMessage(message);
        }

        private sealed class MessengerBinder : Binder
        {
            public MessengerBinder(Messenger owner)
            {
                Owner = owner;
            }

            public Messenger Owner { get; }
        }
    }
}
