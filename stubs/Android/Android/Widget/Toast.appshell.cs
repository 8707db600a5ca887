// Stands in for Mono.Android's Android.Widget.Toast: Show prints the message on the host's screen.
using Android.App;
using Android.Content;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public static Toast MakeText(Context context, int resId, ToastLength duration)
        {
            return new Toast(context.GetString(resId));
        }

        public void Show()
        {
            if (ActivityThread.Current != null)
                ActivityThread.Current.Print("toast: " + _text);
            else
                System.Console.WriteLine("toast: " + _text);
        }
    }
}
