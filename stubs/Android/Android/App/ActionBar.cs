// Stands in for Mono.Android's Android.App.ActionBar: the activity's title bar state (title, subtitle, icon, home
// as up, shown); its Home item is Android.Resource.Id.Home in the options menu.
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.App
{
    [System.Flags]
    public enum ActionBarDisplayOptions
    {
        UseLogo = 1,
        ShowHome = 2,
        HomeAsUp = 4,
        ShowTitle = 8,
        ShowCustom = 16,
    }

    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar(Context context)
        {
            ThemedContext = context;
        }

        public Context ThemedContext { get; private set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public bool IsShowing { get; private set; } = true;
        public bool HomeAsUp { get; private set; }
        public bool HomeButtonEnabled { get; private set; }
        public int IconResource { get; private set; }
        public View CustomView { get; private set; }
        public ActionBarDisplayOptions DisplayOptions { get; set; } = ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowTitle;
        /// <summary>
        /// Always 112, unlike Android, where the height comes from the theme and layout.
        /// </summary>
        public int Height { get; } = 112;

        public void SetTitle(int resId)
        {
            Title = ThemedContext.GetString(resId);
        }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            HomeAsUp = showHomeAsUp;
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
            HomeButtonEnabled = enabled;
        }

        /// <summary>
        /// These three setters do nothing, and SetDisplayHomeAsUpEnabled leaves DisplayOptions
        /// alone too, unlike Android, where each sets or clears its flag in the display options.
        /// </summary>
        public void SetDisplayShowHomeEnabled(bool showHome)
        {
        }

        public void SetDisplayShowTitleEnabled(bool showTitle)
        {
        }

        public void SetDisplayShowCustomEnabled(bool showCustom)
        {
        }

        public void SetIcon(int resId)
        {
            IconResource = resId;
        }

        public void SetIcon(Drawable icon)
        {
        }

        public void SetLogo(int resId)
        {
        }

        public void SetBackgroundDrawable(Drawable d)
        {
        }

        public void SetCustomView(View view)
        {
            CustomView = view;
        }

        public void SetCustomView(int resId)
        {
            CustomView = LayoutInflater.From(ThemedContext).Inflate(resId, null);
        }

        public void Show()
        {
            IsShowing = true;
        }

        public void Hide()
        {
            IsShowing = false;
        }
    }
}
