// Stands in for Mono.Android's Android.Widget.Toast: Show prints the message (or the texts of its custom view) on
// the host's screen.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;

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

        /// <summary>A toast that shows the view set on it.</summary>
        public Toast(Context context)
        {
        }

        public ToastLength Duration { get; set; }

        public View View { get; set; }

        /// <summary>Where on the screen the toast would appear; nothing is drawn here.</summary>
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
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
            string text = _text ?? string.Join(" ", Texts(View));
            if (ActivityThread.Current != null)
                ActivityThread.Current.Print("toast: " + text);
            else
                System.Console.WriteLine("toast: " + text);
        }

        /// <summary>The texts of the view's visible text views, in order.</summary>
        private static IEnumerable<string> Texts(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                yield break;
            var textView = view as TextView;
            if (textView != null && !string.IsNullOrEmpty(textView.Text))
                yield return textView.Text;
            var group = view as ViewGroup;
            if (group == null)
                yield break;
            for (int i = 0; i < group.ChildCount; i++)
                foreach (string text in Texts(group.GetChildAt(i)))
                    yield return text;
        }
    }
}
