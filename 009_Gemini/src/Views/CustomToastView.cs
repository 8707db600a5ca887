/*
 * Builds one reusable long, vertically centered Toast whose view is this layout; each Show
 * overload rewrites the message text and redisplays that same Toast. Initialize runs from the
 * constructor, so both fields are set before any Show.
 */
using Android.Widget;
using Android.Content;
using Android.Views;

namespace Gemini.Views
{
    public class CustomToastView : LinearLayout
    {
        private TextView _toastMessageText;
        private Toast _toast;

        public CustomToastView(Context context) : base(context)
        {
            Initialize(context);
        }

        void Initialize(Context context)
        {
            // With this as root, Inflate attaches the layout here and returns this view itself.
            View view = LayoutInflater.From(context).Inflate(Resource.Layout.toast_view, this);

            _toastMessageText = view.FindViewById<TextView>(Resource.Id.toastMessage);
            _toastMessageText.Text = "";

            _toast = new Toast(context);
            _toast.SetGravity(GravityFlags.CenterVertical, 0, 0);
            _toast.Duration = ToastLength.Long;
            _toast.View = view;
        }

        public void Show(string format, string arg)
        {
            // Example: format "Saved {0}" with arg "a.txt" shows "Saved a.txt"; placeholders above
            // {0} throw FormatException.
            _toastMessageText.Text = string.Format(format, arg);
            _toast.Show();
        }

        public void Show(string message)
        {
            _toastMessageText.Text = message;
            _toast.Show();
        }
    }
}
