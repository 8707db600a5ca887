// Stands in for Mono.Android's Android.Content.Context and ContextWrapper: package name, system services
// and the system-wide broadcast bus (receivers run on the main looper, as on Android).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.OS;

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        protected Context()
        {
        }

        protected Context(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public const string UsbService = "usb";

        private static readonly object s_receiversLock = new object();
        private static readonly List<Registration> s_receivers = new List<Registration>();

        /// <summary>The setting ANDROID_PACKAGE_NAME, else the entry assembly's name in lower case.</summary>
        public virtual string PackageName
        {
            get
            {
                string name = Environment.GetEnvironmentVariable("ANDROID_PACKAGE_NAME");
                if (!string.IsNullOrEmpty(name))
                    return name;
                Assembly entry = Assembly.GetEntryAssembly();
                return entry == null ? "app" : entry.GetName().Name.ToLowerInvariant();
            }
        }

        public virtual Android.Content.Res.Resources Resources
        {
            get { return Android.Content.Res.Resources.System; }
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public string GetString(int resId, params Java.Lang.Object[] formatArgs)
        {
            return Resources.GetString(resId, formatArgs);
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case UsbService:
                    return Android.Hardware.Usb.UsbManager.Instance;
                default:
                    return null;
            }
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (s_receiversLock)
            {
                s_receivers.Add(new Registration(this, receiver, filter));
            }
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (s_receiversLock)
            {
                if (s_receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                {
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        public virtual void SendBroadcast(Intent intent)
        {
            Broadcast(intent);
        }

        /// <summary>Delivers an intent to every receiver whose filter holds its action, each on the main looper.</summary>
        internal static void Broadcast(Intent intent)
        {
            List<Registration> targets;
            lock (s_receiversLock)
            {
                targets = s_receivers.Where(r => r.Filter.HasAction(intent.Action)).ToList();
            }
            if (targets.Count == 0)
                return;
            var handler = new Handler(Looper.MainLooper);
            foreach (Registration target in targets)
            {
                handler.Post(() => target.Receiver.OnReceive(target.Context, intent));
            }
        }

        private sealed class Registration
        {
            public Registration(Context context, BroadcastReceiver receiver, IntentFilter filter)
            {
                Context = context;
                Receiver = receiver;
                Filter = filter;
            }

            public Context Context { get; }
            public BroadcastReceiver Receiver { get; }
            public IntentFilter Filter { get; }
        }
    }

    public partial class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
