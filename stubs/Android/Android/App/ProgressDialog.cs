// Stands in for Mono.Android's Android.App.ProgressDialog: an alert dialog with a progress bar (its message,
// style, progress and maximum are kept).
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1,
    }

    public class ProgressDialog : AlertDialog
    {
        private readonly ProgressBar _bar;

        public ProgressDialog(Context context) : base(context)
        {
            _bar = new ProgressBar(context) { Indeterminate = true };
            SetView(_bar);
        }

        /// <summary>
        /// The theme is ignored.
        /// </summary>
        public ProgressDialog(Context context, int theme) : this(context)
        {
        }

        public ProgressDialogStyle Style { get; private set; }

        public bool Indeterminate
        {
            get { return _bar.Indeterminate; }
            set { _bar.Indeterminate = value; }
        }

        public int Max
        {
            get { return _bar.Max; }
            set { _bar.Max = value; }
        }

        public int Progress
        {
            get { return _bar.Progress; }
            set { _bar.Progress = value; }
        }

        /// <summary>
        /// The style is only recorded and the bar is not changed. Android shows a horizontal bar
        /// with a percentage and a count for Horizontal instead of a spinner.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle style)
        {
            Style = style;
        }

        public void IncrementProgressBy(int diff)
        {
            _bar.IncrementProgressBy(diff);
        }

        public static ProgressDialog Show(Context context, string title, string message)
        {
            return Show(context, title, message, true, false);
        }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            return Show(context, title, message, indeterminate, false);
        }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
        {
            var dialog = new ProgressDialog(context);
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.Indeterminate = indeterminate;
            dialog.SetCancelable(cancelable);
            dialog.Show();
            return dialog;
        }
    }
}
