// Stands in for Mono.Android's Android.Views.InputMethods: the soft keyboard (shown or hidden, for the view that
// asked) and the editor actions of its action key.
using System;
using Android.OS;

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ImeAction
    {
        ImeNull = 0,
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7,
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    [Flags]
    public enum ShowFlags
    {
        None = 0,
        Implicit = 1,
        Forced = 2,
    }

    [Flags]
    public enum ShowSoftInputFlags
    {
        None = 0,
        Implicit = 1,
        Forced = 2,
    }

    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();

        private InputMethodManager()
        {
        }

        /// <summary>Whether the soft keyboard is up.</summary>
        public bool IsAcceptingText { get; private set; }

        /// <summary>The view the keyboard types into, while it is up.</summary>
        public View ServedView { get; private set; }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            IsAcceptingText = true;
            ServedView = view;
            return true;
        }

        public bool ShowSoftInput(View view, ShowSoftInputFlags flags)
        {
            return ShowSoftInput(view, ShowFlags.Implicit);
        }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            bool wasUp = IsAcceptingText;
            IsAcceptingText = false;
            ServedView = null;
            return wasUp;
        }

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
        {
            IsAcceptingText = !IsAcceptingText;
        }
    }
}
