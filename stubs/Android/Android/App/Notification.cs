// Stands in for Mono.Android's notifications: Notification and its Builder, NotificationChannel, PendingIntent
// and NotificationManager, whose Notify prints the notification on the host's screen and keeps it among the
// active ones until cancelled.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Service.Notification;

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        public const int VisibilityPublic = 1;
        public const int VisibilityPrivate = 0;
        public const int VisibilitySecret = -1;
        public const int DefaultSound = 1;
        public const int DefaultVibrate = 2;
        public const int DefaultLights = 4;
        public const int DefaultAll = -1;

        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public string Ticker { get; internal set; }
        public int SmallIcon { get; internal set; }
        public int Number { get; internal set; }
        public string Group { get; internal set; }
        public bool GroupSummary { get; internal set; }
        public string ChannelId { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Builder SetTicker(string ticker) { _notification.Ticker = ticker; return this; }
            /// <summary>
            /// The defaults are ignored in this stub, whereas on Android SetDefaults turns on the
            /// system sound, vibration or lights for the notification.
            /// </summary>
            public Builder SetDefaults(NotificationDefaults defaults) { return this; }
            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Builder SetChannelId(string channelId) { _notification.ChannelId = channelId; return this; }
            public Notification Build() { return _notification; }
        }
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
        All = -1,
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public enum NotificationPriority
    {
        Min = -2,
        Low = -1,
        Default = 0,
        High = 1,
        Max = 2,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public sealed class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        private readonly Dictionary<string, StatusBarNotification> _active = new Dictionary<string, StatusBarNotification>();
        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();

        private NotificationManager()
        {
        }

        /// <summary>
        /// The channel is only stored, and Notify never looks it up, so a notification whose
        /// channel was never created is still shown. Android 8 and later drop such a notification
        /// for an app that targets that level.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
                _channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            Notify(null, id, notification);
        }

        /// <summary>Shows the notification: one line on the host's screen; it stays active until cancelled.</summary>
        public void Notify(string tag, int id, Notification notification)
        {
            lock (_active)
                _active[tag + "/" + id] = new StatusBarNotification(tag, id, notification);
            string line = "notification: " + notification.Title + (notification.Text == null ? "" : " | " + notification.Text)
                + (notification.Number > 0 ? " (" + notification.Number + ")" : "") + (notification.GroupSummary ? " [summary]" : "");
            if (ActivityThread.Current != null)
                ActivityThread.Current.Print(line);
            else
                Console.WriteLine(line);
        }

        public void Cancel(int id)
        {
            Cancel(null, id);
        }

        public void Cancel(string tag, int id)
        {
            lock (_active)
                _active.Remove(tag + "/" + id);
        }

        public void CancelAll()
        {
            lock (_active)
                _active.Clear();
        }

        public StatusBarNotification[] GetActiveNotifications()
        {
            lock (_active)
                return _active.Values.ToArray();
        }

        internal static void Reset()
        {
            Instance.CancelAll();
        }
    }

    /// <summary>An intent the system runs later for the app (a notification's tap): an activity, a broadcast or a service.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly Context _context;
        private readonly char _kind;

        private PendingIntent(Context context, Intent intent, char kind)
        {
            _context = context;
            Intent = intent;
            _kind = kind;
        }

        public Intent Intent { get; }

        /// <summary>
        /// The request code and flags are ignored in this stub, so each call gives a new,
        /// independent PendingIntent around the intent. Android matches an existing PendingIntent
        /// by request code and intent and applies UpdateCurrent, CancelCurrent, NoCreate and
        /// OneShot to it. From Android 12, it also throws when neither an immutable nor a mutable
        /// flag is given.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, intent, 'a');
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, intent, 'b');
        }

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, intent, 's');
        }

        public void Send()
        {
            if (_kind == 'a')
                _context.StartActivity(Intent);
            else if (_kind == 'b')
                _context.SendBroadcast(Intent);
            else
                _context.StartService(Intent);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
    }
}

namespace Android.Service.Notification
{
    public class StatusBarNotification : Java.Lang.Object
    {
        internal StatusBarNotification(string tag, int id, Android.App.Notification notification)
        {
            Tag = tag;
            Id = id;
            Notification = notification;
        }

        public string Tag { get; }
        public int Id { get; }
        public Android.App.Notification Notification { get; }
    }
}

namespace Android.Support.V4.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Android.App.Notification _notification = new Android.App.Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Builder SetTicker(string ticker) { _notification.Ticker = ticker; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
            /// <summary>
            /// SetVisibility, SetDefaults and SetPriority keep nothing in this stub, while
            /// NotificationCompat stores them on the notification it builds.
            /// </summary>
            public Builder SetVisibility(int visibility) { return this; }
            public Builder SetGroup(string group) { _notification.Group = group; return this; }
            public Builder SetGroupSummary(bool summary) { _notification.GroupSummary = summary; return this; }
            public Builder SetNumber(int number) { _notification.Number = number; return this; }
            public Builder SetDefaults(int defaults) { return this; }
            public Builder SetContentIntent(Android.App.PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Builder SetPriority(int priority) { return this; }
            public Builder SetChannelId(string channelId) { _notification.ChannelId = channelId; return this; }
            public Android.App.Notification Build() { return _notification; }
        }
    }
}
