// Stands in for Mono.Android's Android.Views.Window: the top of an activity's or dialog's view tree (its decor
// view, which holds the content frame Android.Resource.Id.Content), its flags and soft input mode.
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128,
        Fullscreen = 1024,
        Secure = 8192,
        ShowWhenLocked = 524288,
        TurnScreenOn = 2097152,
        DismissKeyguard = 4194304,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateUnchanged = 1,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        StateAlwaysVisible = 5,
        AdjustResize = 16,
        AdjustPan = 32,
        AdjustNothing = 48,
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
        Progress = 2,
        IndeterminateProgress = 5,
        ActionBar = 8,
    }

    public class Window : Java.Lang.Object
    {
        private readonly FrameLayout _decor;
        private readonly FrameLayout _content;

        public Window(Context context)
        {
            Context = context;
            _decor = new FrameLayout(context);
            _content = new FrameLayout(context) { Id = Android.Resource.Id.Content };
            _decor.AddView(_content, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            _decor.AttachedWindow = this;
        }

        public Context Context { get; private set; }

        /// <summary>The root of the window's views; the content frame (Android.Resource.Id.Content) is its child.</summary>
        public View DecorView
        {
            get { return _decor; }
        }

        /// <summary>The content frame that SetContentView fills.</summary>
        public ViewGroup ContentFrame
        {
            get { return _content; }
        }

        public WindowManagerFlags Flags { get; private set; }

        public SoftInput SoftInputMode { get; private set; }

        internal IBinder Token { get; } = new Binder();

        public View CurrentFocus
        {
            get { return _decor.FindFocus(); }
        }

        public void SetContentView(int layoutResID)
        {
            _content.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResID, _content, true);
        }

        public void SetContentView(View view)
        {
            _content.RemoveAllViews();
            if (view != null)
                _content.AddView(view, view.LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        public void AddContentView(View view, ViewGroup.LayoutParams @params)
        {
            _content.AddView(view, @params);
        }

        public View FindViewById(int id)
        {
            return _decor.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Flags &= ~flags;
        }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = (Flags & ~mask) | (flags & mask);
        }

        public void SetSoftInputMode(SoftInput mode)
        {
            SoftInputMode = mode;
        }

        public bool RequestFeature(WindowFeatures featureId)
        {
            // Always true here; Android returns whether the feature is supported and throws
            // AndroidRuntimeException once content has been added.
            return true;
        }

        public void SetBackgroundDrawable(Drawable drawable)
        {
            _decor.Background = drawable;
        }

        public void SetBackgroundDrawableResource(int resId)
        {
            _decor.SetBackgroundResource(resId);
        }

        /// <summary>
        /// Ignored in this stub; Android sets the window's layout width and height.
        /// </summary>
        public void SetLayout(int width, int height)
        {
        }

        /// <summary>
        /// Ignored in this stub; Android sets the window's gravity attribute.
        /// </summary>
        public void SetGravity(GravityFlags gravity)
        {
        }

        public void SetTitle(string title)
        {
            Title = title;
        }

        public string Title { get; private set; }
    }
}
