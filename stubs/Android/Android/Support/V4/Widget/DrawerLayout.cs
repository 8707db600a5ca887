// Stands in for the support library's Android.Support.V4.Widget.DrawerLayout: the content and its side drawers
// (children with layout_gravity start/left or end/right); a drawer is open or closed, and the drawer listener hears.
using System;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.Widget
{
    using View = Android.Views.View;

    public class DrawerLayout : ViewGroup
    {
        private IDrawerListener _listener;

        public DrawerLayout(Context context) : base(context)
        {
        }

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public DrawerLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;

        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            string gravity = attrs == null ? null : attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "layout_gravity");
            var layoutParams = new LayoutParams(Context, attrs);
            if (gravity != null)
                layoutParams.Gravity = gravity.Contains("end") || gravity.Contains("right") ? GravityFlags.End : gravity.Contains("start") || gravity.Contains("left") ? GravityFlags.Start : GravityFlags.NoGravity;
            return layoutParams;
        }

        public void SetDrawerListener(IDrawerListener listener)
        {
            _listener = listener;
        }

        public void AddDrawerListener(IDrawerListener listener)
        {
            // Replaces the one listener, like SetDrawerListener; the support library's
            // AddDrawerListener adds to a list, so every added listener hears.
            _listener = listener;
        }

        public void SetDrawerShadow(int resId, int gravity)
        {
        }

        /// <summary>
        /// Does nothing here; in the support library a locked-open or locked-closed mode also opens
        /// or closes the drawers.
        /// </summary>
        public void SetDrawerLockMode(int lockMode)
        {
        }

        public bool IsDrawerOpen(View drawer)
        {
            return drawer != null && drawer.Activated;
        }

        public bool IsDrawerOpen(int gravity)
        {
            return IsDrawerOpen(FindDrawer(gravity));
        }

        public void OpenDrawer(View drawerView)
        {
            SetOpen(drawerView, true);
        }

        public void OpenDrawer(int gravity)
        {
            // A gravity with no matching drawer does nothing here, where the support library
            // throws IllegalArgumentException; CloseDrawer(int) differs the same way.
            SetOpen(FindDrawer(gravity), true);
        }

        public void CloseDrawer(View drawerView)
        {
            SetOpen(drawerView, false);
        }

        public void CloseDrawer(int gravity)
        {
            SetOpen(FindDrawer(gravity), false);
        }

        public void CloseDrawers()
        {
            foreach (View drawer in Children().Where(IsDrawer).ToList())
                SetOpen(drawer, false);
        }

        /// <summary>For the host: the drawer views (open ones are Activated and visible).</summary>
        public View[] Drawers
        {
            get { return Children().Where(IsDrawer).ToArray(); }
        }

        public override void OnViewAdded(View child)
        {
            if (IsDrawer(child))
                child.Visibility = ViewStates.Invisible;
        }

        private static bool IsDrawer(View view)
        {
            var layoutParams = view.LayoutParameters as LayoutParams;
            return layoutParams != null && layoutParams.Gravity != GravityFlags.NoGravity;
        }

        private View FindDrawer(int gravity)
        {
            return Children().Where(IsDrawer).FirstOrDefault(v => ((int)((LayoutParams)v.LayoutParameters).Gravity & 7) == (gravity & 7) || gravity == (int)GravityFlags.Start);
        }

        /// <summary>
        /// Opens or closes at once, with no OnDrawerSlide or OnDrawerStateChanged calls, which the
        /// support library makes during its animation.
        /// </summary>
        private void SetOpen(View drawer, bool open)
        {
            if (drawer == null || drawer.Activated == open)
                return;
            drawer.Activated = open;
            drawer.Visibility = open ? ViewStates.Visible : ViewStates.Invisible;
            if (open)
            {
                if (_listener != null)
                    _listener.OnDrawerOpened(drawer);
                if (DrawerOpened != null)
                    DrawerOpened(this, new DrawerOpenedEventArgs(drawer));
            }
            else
            {
                if (_listener != null)
                    _listener.OnDrawerClosed(drawer);
                if (DrawerClosed != null)
                    DrawerClosed(this, new DrawerClosedEventArgs(drawer));
            }
        }

        public interface IDrawerListener : Android.Runtime.IJavaObject
        {
            void OnDrawerClosed(View drawerView);
            void OnDrawerOpened(View drawerView);
            void OnDrawerSlide(View drawerView, float slideOffset);
            void OnDrawerStateChanged(int newState);
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
            }

            public GravityFlags Gravity { get; set; }
        }

        public class DrawerOpenedEventArgs : EventArgs
        {
            public DrawerOpenedEventArgs(View drawerView)
            {
                DrawerView = drawerView;
            }

            public View DrawerView { get; private set; }
        }

        public class DrawerClosedEventArgs : EventArgs
        {
            public DrawerClosedEventArgs(View drawerView)
            {
                DrawerView = drawerView;
            }

            public View DrawerView { get; private set; }
        }
    }
}
