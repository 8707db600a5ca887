// Stands in for the view side of Mono.Android's Android.App.Activity: its window and content views, the layout
// inflater, the focused view.
using Android.Views;

namespace Android.App
{
    public partial class Activity
    {
        private Window _window;

        public virtual Window Window
        {
            get { return _window ?? (_window = new Window(this)); }
        }

        public virtual LayoutInflater LayoutInflater
        {
            get { return LayoutInflater.From(this); }
        }

        public View CurrentFocus
        {
            get { return Window.CurrentFocus; }
        }

        public virtual void SetContentView(int layoutResID)
        {
            Window.SetContentView(layoutResID);
        }

        public virtual void SetContentView(View view)
        {
            Window.SetContentView(view);
        }

        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            view.LayoutParameters = @params;
            Window.SetContentView(view);
        }

        public virtual void AddContentView(View view, ViewGroup.LayoutParams @params)
        {
            Window.AddContentView(view, @params);
        }

        public virtual View FindViewById(int id)
        {
            return Window.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }
    }
}
