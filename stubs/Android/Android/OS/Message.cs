// Stands in for Mono.Android's Android.OS.Message.

namespace Android.OS
{
    public sealed class Message : Java.Lang.Object
    {
        private Bundle _data;

        public static Message Obtain()
        {
            return new Message();
        }

        public Messenger ReplyTo { get; set; }

        public Handler Target { get; internal set; }

        /// <summary>Never null: an empty bundle is created on first read, as on Android.</summary>
        public Bundle Data
        {
            get { return _data ?? (_data = new Bundle()); }
            set { _data = value; }
        }
    }
}
